/*
 * Media source contract: start, finish, setup, and reads into a ByteBuffer.
 */
namespace SelreBex.RecordManagerXamarin
{
	public interface IMediaDataSource
	{
		void Start ();
		void Finish ();
		bool SetupMediaDataSource ();
		int Read (Java.Nio.ByteBuffer buffer);
	}
}
