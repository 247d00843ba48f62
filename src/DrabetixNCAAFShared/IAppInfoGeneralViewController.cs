/*
 * General screen contract; implementers need only support being dismissed.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoGeneralViewController
	{
		void Dismiss();
	}
}
