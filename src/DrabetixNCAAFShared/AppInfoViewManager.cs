/*
 * Drives a menu of info screens. AppInfoItems supplies the labels to display, and OnItemSelected
 * maps a chosen label back to the matching view controller action. The controller is held only
 * between OnEnter and OnExit.
 */
namespace SelreBex.DrabetixNCAAFShared
{
    public class AppInfoViewManager
    {
        private IAppInfoViewController _ViewController;

        public string[] AppInfoItems { get; set; }

        public AppInfoViewManager(ApplicationManager applicationManager) 
        {
            // Each label must equal a string compared in OnItemSelected exactly; a label without a
            // matching branch does nothing when picked.
            AppInfoItems = new string[]
                {
                    "AppInfo",
                    "Explorer",
                    "Current look",
                    "Settings",
                    "Close",
                };
        }

        public void OnEnter(IAppInfoViewController viewController)
        {
            _ViewController = viewController;
        }

        public void OnExit()
        {
            _ViewController = null;
        }

        public void OnItemSelected(string item)
        {
            // Comparison is ordinal and case-sensitive, so "settings" matches no branch and falls
            // through with no action; a null item throws.
            if (item.Equals("AppInfo"))
            {
                _ViewController.ShowAppInfo();
            }
            else if (item.Equals("Explorer"))
            {
                _ViewController.ShowExplorer();
            }
            else if (item.Equals("Current look"))
            {
                _ViewController.ShowCurrentLook();
            } 
            else if (item.Equals("Settings"))
            {
                _ViewController.ShowSettings();
            }
            else if (item.Equals("Close"))
            {
                _ViewController.Dismiss();
            }
        }
    }
}
