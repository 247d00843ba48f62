/*
 * Attaches a leaderboard screen's view controller on OnEnter, fills in its fixed title and
 * subtitle, and drops the reference on OnExit.
 */
using SelreBex.ValdaLio.Content;
using Serilog;

namespace SelreBex.DrabetixNCAAFShared
{
	public class MostDieHardSchoolViewManager
	{
		private static readonly string TAG = "MostDieHardSchoolViewManager";
		private ApplicationManager _ApplicationManager;
		private IMostDieHardSchoolViewController _ViewController;

		public MostDieHardSchoolViewManager( ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;
		}

		/// <summary>
		/// viewController must not be null, because its title setters are called at once.
		/// </summary>
		public void OnEnter( IMostDieHardSchoolViewController viewController )
		{
			_ViewController = viewController;

			_ViewController.SetTitle ("MOST DIEHARD SCHOOL");
			_ViewController.SetSecondryTitle ("TEAMS RANKED BY NUMBER OF SHARES");
		}
			
		public void OnExit()
		{
			_ViewController = null;
		}

	}
}
