/*
 * About-screen contract: rate-app and tell-a-friend launches, progress display, alert messages and
 * dismissal.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAboutViewController
	{
		void LaunchRateApp();
		void LaunchTellFriend(string subject, string body);
		void ClearProgress();
		void ShowProgress();
		void ShowAlertMessage(string title, string message);
		void Dismiss();
	}
}
