/*
 * Recording modes are snapshot or video; None aliases Unknown, so both are zero.
 */
namespace SelreBex.RecordManagerXamarin
{
	public enum RecordingMode
	{
		Unknown,
		None = Unknown,
		Snapshot,
		Video
	}
}
