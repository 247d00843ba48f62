/*
 * Contract for the current-look info screen, whose only operation is closing it.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoCurrentLookViewController
	{
		void Dismiss();
	}
}
