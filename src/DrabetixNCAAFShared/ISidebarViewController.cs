/*
 * Declares a sidebar contract: button visibility and text by index, switching among several views,
 * and hiding the sidebar.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface ISidebarViewController
	{
		void SetButtonVisibility(int buttonIndex, bool visible);
		void SetButtonText(int buttonIndex, string text);
		void ShowTeamsView();
        void ShowCalibrationView();
		void ShowGalleryView(bool showPublicGallery);
        void ShowAboutView();
        void ShowSettingsView();
        void ShowMostDieHardSchoolView();

        void Hide();
	}
}
