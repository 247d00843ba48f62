/*
 * Declares a teams screen that shows a title, integer download progress, the current team name and
 * download failures.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface ITeamsViewController
	{
		void ShowDownloadProgressView(string message);
		void SetTitle(string title);
		void HideDownloadProgressView();
		void ShowDownloadFailedMessage(string title, string message);
		void UpdateTeamName(string message);
		void UpdateDownloadProgress(int progress);
		void Dismiss();
	}
}
