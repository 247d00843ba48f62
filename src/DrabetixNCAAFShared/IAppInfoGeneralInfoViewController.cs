/*
 * General-info screen contract; closing the screen is the only operation it declares.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoGeneralInfoViewController
	{
		void Dismiss();
	}
}
