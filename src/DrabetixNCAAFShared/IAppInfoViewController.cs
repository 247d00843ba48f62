/*
 * Hub screen contract: open the app-info, explorer, current-look or settings pages, or close.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoViewController
	{
		void ShowAppInfo();
		void ShowExplorer();
		void ShowCurrentLook();
		void ShowSettings();
		void Dismiss();
	}
}
