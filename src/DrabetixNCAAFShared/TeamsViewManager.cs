/*
 * Runs the team picker. While it is shown it pauses face painting, if the app is initialized, and
 * a selected team starts a manifest load whose download events drive a progress view and finally
 * dismiss the picker. OnEnter subscribes to content manager events and OnExit unsubscribes and
 * clears the controller. The bulk-finished handler is also removed on dismissal and in the
 * finalizer. _ChangingTeam ignores further selections until a failure or TryDismissView clears it,
 * and a dismissal that arrives with no controller attached is saved in _PendingDismiss and carried
 * out on the next OnEnter.
 */
using System.Collections.Generic;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Content;
using System.Drawing;

namespace SelreBex.DrabetixNCAAFShared
{
	public class TeamsViewManager
	{
		private readonly ApplicationManager _ApplicationManager;
		private ITeamsViewController _ViewController;
		
		public static readonly string OtherSchoolsSectionTitle = "...";

		private bool _ChangingTeam;

		private bool _PendingDismiss;

		/// <summary>
		/// Last progress value forwarded, so repeated values are neither logged nor sent to the
		/// view.
		/// </summary>
		private int currentProgress;
		private static readonly string TAG = "TeamsViewManager";
		
		public TeamsViewManager(ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;
		}
		
		~TeamsViewManager()
		{
			_ApplicationManager.ContentManager.BulkDownloadContentFinished -= OnBulkDownloadFinished;
		}
		
		public void OnEnter(ITeamsViewController viewController)
		{
			Serilog.Log.ForContext("TAG", TAG).Information("TeamsViewManager.OnEnter");
			
			if (ApplicationManager.Instance.IsInitialized)
				ApplicationManager.Instance.FacePaintManager.Stop();
			
			_ViewController = viewController;
			
			_ViewController.SetTitle(ApplicationManager.Instance.ContentManager.AppStrings.teamSelectText);
			
			_ApplicationManager.ContentManager.DownloadLeagueStarted += OnDownloadStarted;
			_ApplicationManager.ContentManager.DownloadLeagueSucceeded += OnDownloadTeamsSucceeded;
			_ApplicationManager.ContentManager.DownloadLeagueFailed += OnDownloadFailed;
			
			_ApplicationManager.ContentManager.DownloadManifestStarted += OnDownloadStarted;
			_ApplicationManager.ContentManager.DownloadManifestFailed += OnDownloadFailed;
			
			_ApplicationManager.ContentManager.BulkDownloadContentStarted += OnBulkDownloadStarted;
			// Removing before adding keeps a single subscription when OnEnter runs again. Removing
			// a handler that is not attached does nothing.
			_ApplicationManager.ContentManager.BulkDownloadContentFinished -= OnBulkDownloadFinished;
			_ApplicationManager.ContentManager.BulkDownloadContentFinished += OnBulkDownloadFinished;
			_ApplicationManager.ContentManager.BulkDownloadContentProgress += OnBulkDownloadProgress;
			
			if (_PendingDismiss){
				TryDismissView();
			}
		}
		
		public void OnExit()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("TeamsViewManager.OnExit");
			
			_ApplicationManager.ContentManager.DownloadLeagueStarted  -= OnDownloadStarted;
			_ApplicationManager.ContentManager.DownloadLeagueSucceeded -= OnDownloadTeamsSucceeded;
			_ApplicationManager.ContentManager.DownloadLeagueFailed -= OnDownloadFailed;
			
			_ApplicationManager.ContentManager.DownloadManifestStarted -= OnDownloadStarted;
			_ApplicationManager.ContentManager.DownloadManifestFailed -= OnDownloadFailed;
			
			_ApplicationManager.ContentManager.BulkDownloadContentStarted -= OnBulkDownloadStarted;
			_ApplicationManager.ContentManager.BulkDownloadContentFinished -= OnBulkDownloadFinished;
			_ApplicationManager.ContentManager.BulkDownloadContentProgress -= OnBulkDownloadProgress;
			
			_ViewController = null;
			
			if (ApplicationManager.Instance.IsInitialized)
				ApplicationManager.Instance.FacePaintManager.Start();
		}
		
		public void OnTeamSelected(TeamModel team)
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnTeamSelected {Code}", team.code);
			
			Flurry.Analytics.Portable.AnalyticsApi.LogEvent(
				"Teams-TeamSelected", 
				new Dictionary<string, string>
				{
					{"Team", team.code}
				});
			
			if(!_ChangingTeam)
			{
				_ChangingTeam = true;
				
				// An empty name makes the view show the generic "Downloading Files..." text.
				CallUpdateTeamName(string.Empty);
				
				if (_ViewController != null)
					_ViewController.ShowDownloadProgressView(MiscUtils.Localized("Downloading...", "downloading"));
				
				StartDownloading(team);
			}
		}
		
		public void OnBackButtonTapped()
		{
			Flurry.Analytics.Portable.AnalyticsApi.LogEvent("Teams-Close");
			
			if (_ViewController != null)
				_ViewController.Dismiss();
		}
		
		private void StartDownloading(TeamModel team)
		{
			_ApplicationManager.ContentManager.LoadManifestForTeam(team);
		}
		
		void OnDownloadStarted()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnDownloadStarted");
			
			MiscUtils.RunOnUIThread(() =>
			                        {
				if (_ViewController != null)
					CallUpdateTeamName(string.Empty);
			});
		}
		
		void OnBulkDownloadStarted()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnBulkDownloadStarted");
			
			MiscUtils.RunOnUIThread(() => 
			                        {
				if (_ViewController != null)
				{
					CallUpdateTeamName(string.Empty);
					_ViewController.UpdateDownloadProgress(0);
				}
			});
		}
		
		void OnBulkDownloadProgress(int progress)
		{
			if (currentProgress != progress)
			{
				Serilog.Log.ForContext("TAG", TAG).Verbose("OnBulkDownloadProgress - {0}%", progress);
				currentProgress = progress;
				
				MiscUtils.RunOnUIThread(() =>
				                        {
					if (_ViewController != null)
						_ViewController.UpdateDownloadProgress(progress);
				});
				
			}
		}
		
		/// <summary>
		/// A league download success hides the progress view and dismisses directly, without
		/// passing through TryDismissView.
		/// </summary>
		void OnDownloadTeamsSucceeded()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnDownloadTeamSucceeded");
			
			MiscUtils.RunOnUIThread(() =>
			                        {
				if (_ViewController != null)
				{
					_ViewController.HideDownloadProgressView();
					_ViewController.Dismiss();
				}
			});
		}
		
		void OnBulkDownloadFinished(bool allSucceeded)
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnBulkDownloadFinished allSucceeded={0}", allSucceeded);
			
			if (allSucceeded)
			{
				TryDismissView();
			}
			else
			{
				// A partial failure is reported like any other download failure, which also allows
				// a new team selection.
				OnDownloadFailed(string.Empty);
			}
		}

		/// <summary>
		/// Parameterless overload so it can subscribe to the events that pass no product id.
		/// </summary>
		private void OnDownloadFailed()
		{
			OnDownloadFailed(string.Empty);
		}

		void OnDownloadContentFailed(string productId, SelreBex.CachedHttpDownloaderXamarin.DownloadResult result)
		{
			OnDownloadFailed(productId);
        }

		void OnDownloadFailed(string productId)
		{
			Serilog.Log.ForContext("TAG", TAG).Error("OnDownloadFailed");
			
			_ChangingTeam = false;
			
			MiscUtils.RunOnUIThread(() =>
			                        {
				if (_ViewController != null)
				{
					_ViewController.HideDownloadProgressView();
					_ViewController.ShowDownloadFailedMessage(MiscUtils.Localized("Error", "error"), MiscUtils.Localized("You must be connected to the internet to use this app.", "download_failed_message"));
				}
			});
		}
		
		/// <summary>
		/// Weighted brightness with weights that add up to 1. White gives darkness 0, so it returns
		/// true (dark text); black gives 1, so it returns false. Gray 128 gives about 0.498, so
		/// true, while gray 127 gives about 0.502, so false.
		/// </summary>
		public static bool UseDarkForegroundColor(Color backgroundColor)
		{
			double darkness = 1 - (0.299 * backgroundColor.R + 0.587 * backgroundColor.G + 0.114 * backgroundColor.B)/255;
			return darkness < 0.5;
		}
		
		private void CallUpdateTeamName(string name)
		{
			string teamName = string.IsNullOrEmpty(name) ? 
				MiscUtils.Localized("Downloading Files...", "downloading_files") : 
				string.Format(MiscUtils.Localized("Downloading {0}...", "downloading_named_file"), name);
			if (_ViewController != null)
				_ViewController.UpdateTeamName(teamName);
		}
		
		private void TryDismissView()
		{
			// Cleared at once, before the UI-thread work runs, so a new selection is accepted even
			// if the dismissal has to wait.
			_ChangingTeam = false;
			
			MiscUtils.RunOnUIThread(() =>
			                        {
				if (_ViewController != null)
				{
					_PendingDismiss = false;
					// Removing this handler keeps later bulk downloads from affecting the picker
					// until OnEnter subscribes it again.
					_ApplicationManager.ContentManager.BulkDownloadContentFinished -= OnBulkDownloadFinished;
					
					_ViewController.HideDownloadProgressView();
					_ViewController.Dismiss();
				}
				else
				{
					// No view is attached, so the dismissal waits for the next OnEnter.
					_PendingDismiss = true;
				}
			});
		}
	}
}
