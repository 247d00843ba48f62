/*
 * Keeps the view controller of a general app-info view between OnEnter and OnExit and forwards the
 * exit button to its Dismiss.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public class AppInfoGeneralViewManager
	{
		public enum GeneralViewControllerPathType : int
		{
			Image = 0,
			Text = 1,
			Url = 2
		}

		private IAppInfoGeneralViewController _ViewController;

		public AppInfoGeneralViewManager (ApplicationManager applicationManager)
		{
		}

		public void OnEnter (IAppInfoGeneralViewController viewController)
		{
			_ViewController = viewController;
		}
		
		public void OnExit()
		{
			_ViewController = null;
		}
		
		public void OnExitButtonTapped()
		{
			_ViewController.Dismiss();
		}
	}
}
