/*
 * Post-capture screen contract that adds replay control, save-failure messages, native sharing, a
 * ShareMessenger action and a success view to the inherited public-gallery operations.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// The post-capture share screen.
	/// </summary>
	public interface IShareViewController : IGalleryWebServiceBaseViewController
	{
		void StartReplay();
		void HideReplayViews();
		void UpdateReplayTimerLabel();
		void ShowSaveLocalGalleryFailedMessage(string title, string message);
		void ShowNativeShareView();
		void ShareMessenger();
		void ShowShareSuccessView();
		void HideShareSuccessView();
	}
}
