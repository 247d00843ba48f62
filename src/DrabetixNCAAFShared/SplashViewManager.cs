/*
 * Runs the splash screen. A timer cycles splash images while startup data, the startup app action,
 * the league and the current team's content load, and the screen closes only once both the image
 * cycle and the downloads have finished. OnEnter subscribes to content manager download events and
 * starts the timer from a task. OnExit unsubscribes and clears the controller, so each UI callback
 * checks for null. The first timer tick starts LoadInitialData and then QueryStartupAction, which
 * may show an app action message before LoadLeague. League and download failures either offer a
 * LoadLeague retry or, with several teams, clear the current team and finish anyway.
 */
using System.Threading;
using System.Threading.Tasks;

using SelreBex.IMWebServicesAppActionXamarin;
using SelreBex.ValdaLio;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
	public class SplashViewManager
	{
		private readonly ApplicationManager _ApplicationManager;
		private ISplashViewController _ViewController;
		
		/// <summary>
		/// Set on the first timer tick so LoadInitialData starts only once, however many ticks
		/// follow.
		/// </summary>
		private bool _Initializing;
		
		private Timer _ImageCyclingTimer;
		private int _CycleImageIndex;
		private const int NumImages = 2;
		/// <summary>
		/// This flag and _FilesDownloaded are the two conditions DismissIfReady waits for.
		/// </summary>
		private bool _ImageCyclingCompleted;
		
		private bool _FilesDownloaded;

		private readonly string NotConnectedMessage;

		/// <summary>
		/// The timer fires every 3000 ms, and each image change gets 1000 ms of transition in the
		/// controller.
		/// </summary>
		private const int _ImageCyclingDisplayTime = 3000;
		private const int _ImageCyclingTransitionTime = 1000;

		private static readonly string TAG = "SplashViewManager";
		
		public SplashViewManager (ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;

			NotConnectedMessage = MiscUtils.Localized("You must be connected to the internet to use this app.", "download_failed_message");
		}

		public void OnEnter(ISplashViewController viewController)
		{
			_ViewController = viewController;
			
			_ApplicationManager.ContentManager.DownloadLeagueStarted += OnDownloadLeagueStarted;
			_ApplicationManager.ContentManager.DownloadLeagueSucceeded += OnDownloadLeagueSucceeded;
			_ApplicationManager.ContentManager.DownloadLeagueFailed += OnDownloadLeagueFailed;
			_ApplicationManager.ContentManager.DownloadLeagueUpdated += OnDownloadLeagueUpdated;
			
			_ApplicationManager.ContentManager.DownloadManifestStarted += OnDownloadManifestStarted;
			_ApplicationManager.ContentManager.DownloadManifestFailed += OnDownloadManifestFailed;
			_ApplicationManager.ContentManager.DownloadManifestUpdated += OnDownloadManifestProgress;
			
			_ApplicationManager.ContentManager.BulkDownloadContentStarted += OnBulkDownloadContentStarted;
			_ApplicationManager.ContentManager.BulkDownloadContentFinished += OnBulkDownloadContentFinished;
			
			// The image cycling starts from a task, and the timer's callbacks then hand their work
			// to the UI thread.
			new Task(() =>
			{
				Thread.Sleep(0);
				StartImageCycling();
			}).Start();
		}
		
		public void OnExit()
		{
			_ApplicationManager.ContentManager.DownloadLeagueStarted -= OnDownloadLeagueStarted;
			_ApplicationManager.ContentManager.DownloadLeagueSucceeded -= OnDownloadLeagueSucceeded;
			_ApplicationManager.ContentManager.DownloadLeagueFailed -= OnDownloadLeagueFailed;
			_ApplicationManager.ContentManager.DownloadLeagueUpdated -= OnDownloadLeagueUpdated;
			
			_ApplicationManager.ContentManager.DownloadManifestStarted -= OnDownloadManifestStarted;
			_ApplicationManager.ContentManager.DownloadManifestFailed -= OnDownloadManifestFailed;
			_ApplicationManager.ContentManager.DownloadManifestUpdated -= OnDownloadManifestProgress;
			
			_ApplicationManager.ContentManager.BulkDownloadContentStarted -= OnBulkDownloadContentStarted;
			_ApplicationManager.ContentManager.BulkDownloadContentFinished -= OnBulkDownloadContentFinished;
			
			_ViewController = null;
		}
		
		public void ShowFatalErrorMessage(string title, string message)
		{
			Serilog.Log.ForContext("TAG", TAG).Verbose("ShowFatalErrorMessage");
			
			// Runs on the UI thread and skips the call if the view has already exited.
			MiscUtils.RunOnUIThread(() => 
			{
				if (_ViewController != null)
					_ViewController.ShowFatalErrorMessage(title, message);
			});
		}
		
		void OnDownloadLeagueStarted()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnDownloadTeamsStarted");
		}
		
		void OnDownloadLeagueUpdated(int progress)
		{
		}
		
		void OnDownloadLeagueSucceeded()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnDownloadTeamsSucceeded");

			//only one team either show the only team
			if(OnlyOneTeamAvailable()){
				//set current team
				_ApplicationManager.ContentManager.CurrentTeam = (_ApplicationManager.ContentManager.Teams.Count == 1)?
					_ApplicationManager.ContentManager.Teams[0] : _ApplicationManager.ContentManager.OtherTeams[0];
			}

			//if current team exist just download the file
			if(_ApplicationManager.ContentManager.CurrentTeam != null){
				// _FilesDownloaded stays false here. On this path only the manifest-failed or
				// bulk-finished handlers set it.
				_ApplicationManager.ContentManager.LoadManifestForTeam(_ApplicationManager.ContentManager.CurrentTeam);
			}
			//else let them choose team before downloading
			else{
				// No content is needed before a team is chosen, so the downloads count as done for
				// dismissal.
				_FilesDownloaded = true;
				
				DismissIfReady();
			}
		}
		
		void OnDownloadLeagueFailed()
		{
			Serilog.Log.ForContext("TAG", TAG).Error("OnDownloadTeamsFailed");
			
			ShowDownloadErrorAlert();
		}

		void OnDownloadManifestStarted()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnDownloadManifestStarted");
		}
		
		void OnDownloadManifestFailed()
		{
			Serilog.Log.ForContext("TAG", TAG).Error("OnDownloadManifestFailed");
			
			// With one team there is nothing else to pick, so the user must retry. Otherwise the
			// current team is cleared and the splash still finishes.
			if(OnlyOneTeamAvailable())
				ShowDownloadErrorAlert();
			else{
				_ApplicationManager.ContentManager.CurrentTeam = null;
				
				_FilesDownloaded = true;
				
				DismissIfReady();
			}
		}
		
		void OnDownloadManifestProgress(int progress)
		{
		}
		
		void OnBulkDownloadContentStarted()
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnBulkDownloadContentStarted");
		}
		
		void OnBulkDownloadContentFinished(bool allSucceeded)
		{
			Serilog.Log.ForContext("TAG", TAG).Information("OnBulkDownloadContentFinished allSucceeded={0}", allSucceeded);

			if (allSucceeded)
			{
				_FilesDownloaded = true;
				
				DismissIfReady();
			}
			else
			{
				// A partial download failure is handled like a manifest failure: retry with one
				// team, otherwise clear the team and continue.
				if(OnlyOneTeamAvailable())
					ShowDownloadErrorAlert();
				else
				{
					_ApplicationManager.ContentManager.CurrentTeam = null;
						
					_FilesDownloaded = true;
					
					DismissIfReady();
				}	
			}
		}

		void StartImageCycling(){
			// Starts at -1 so the first tick, at time 0, raises it to 0 and shows image 0.
			_CycleImageIndex = -1;

			// Ticks come at 0, 3000 and 6000 ms. The first two show images 0 and 1, and the third
			// reaches 2, which disposes the timer and marks cycling complete. The splash therefore
			// stays for at least about 6 seconds.
			_ImageCyclingTimer = new Timer((x) =>
			                               {
				_CycleImageIndex++;
				
				if (_CycleImageIndex >= NumImages)
				{
					if (_ImageCyclingTimer != null)
					{
						_ImageCyclingTimer.Dispose();
						_ImageCyclingTimer = null;
					}
				}
				
				MiscUtils.RunOnUIThread(() =>
				                        {
					if (!_Initializing)
					{
						_Initializing = true;
						
						if (_ViewController != null)
							_ViewController.ShowDownloadProgressView();
						
						_ApplicationManager.LoadInitialData((e) =>
						                                    {
							if (e == null)
							{
								QueryStartupAction();
							}
							else
							{
								ShowFatalErrorMessage(MiscUtils.Localized("Error", "error"), e.Message);
							}
						});
					}
					
					// The completion flag is set only if a controller is attached at the final
					// tick.
					if (_ViewController != null)
					{
						if (_CycleImageIndex >= NumImages)
						{
							_ImageCyclingCompleted = true;
							DismissIfReady();
						}
						else
						{
							_ViewController.CycleImage(_CycleImageIndex, _ImageCyclingTransitionTime);
						}
					}
				});
			}, null, 0, _ImageCyclingDisplayTime);
		}
		
		private void DismissIfReady()
		{
			// Whichever of the image cycle and the downloads finishes second performs the
			// dismissal. IsInitialized is set before the dismiss is posted to the UI thread.
			if (_FilesDownloaded && _ImageCyclingCompleted)
			{
				ApplicationManager.Instance.IsInitialized = true;
				
				MiscUtils.RunOnUIThread(() =>
				                        {
					if (_ViewController != null)
						_ViewController.Dismiss();
				});
			}
		}
		
		private void ShowDownloadErrorAlert()
		{
			MiscUtils.RunOnUIThread(() =>
			                        {
				if (_ViewController != null)
					_ViewController.ShowMustBeConnectedMessage(MiscUtils.Localized("Error", "error"), 
					                                           NotConnectedMessage, 
					                                           () => 
					                                           {
						// A retry restarts from the league download, not from the initial data or
						// startup action.
						_ApplicationManager.ContentManager.LoadLeague();
					});
			});
		}

		void ShowAppActionAlert(AppActionModel appActionModel){
			// Only a Message verb shows an alert, and any other verb goes straight on to loading
			// the league.
			if (appActionModel.verb == AppActionVerb.Message)
			{

				MiscUtils.RunOnUIThread(() => {
					if(_ViewController != null)
						_ViewController.ShowAppActionMessage(
							MiscUtils.Localized("Diehard Fan – Tricolor de Corazón", "message_box_title"), 
						appActionModel.text, 
						appActionModel.allowCancel, 
						//ok action
						() => {
							// When cancel is allowed, OK goes on to the league load; otherwise the
							// same alert is shown again. In both cases okAction is then opened as
							// a URL.
							if(appActionModel.allowCancel)
								_ApplicationManager.ContentManager.LoadLeague();
							else
                                ShowAppActionAlert(appActionModel);
							MiscUtils.OpenUrl(appActionModel.okAction);
						},
						//cancel action
						() => {
							//if user hit cancel just proceed 
							_ApplicationManager.ContentManager.LoadLeague();
						});
					
				});
			}
			else
			{
				_ApplicationManager.ContentManager.LoadLeague();
			}
		}

		private bool OnlyOneTeamAvailable()
		{
			// Compares the content manager's NumTeams with 1. Failure handling and automatic team
			// selection depend on this check.
			return _ApplicationManager.ContentManager.NumTeams == 1;
		}
		
		private void QueryStartupAction()
		{
			AppActionManager appActionManager = ApplicationManager.Instance.AppActionManager;
			appActionManager.GetStartupAppAction(appActionModel =>
			                                     {
				// A null result counts as a connection failure, and the retry asks for the startup
				// action again.
				if(appActionModel == null)
				{
					//ask the user if they want to retry if it fails retry
					MiscUtils.RunOnUIThread(() => 
					                        {
						if (_ViewController != null)
							_ViewController.ShowMustBeConnectedMessage(MiscUtils.Localized("Error", "error"), 
							                                           NotConnectedMessage, () => 
							                                           {
								//try to get startup action again if the user wants to also this has a chance to create an infinite loop
                                QueryStartupAction();
							});
					});
				}else {
										
					//app action return
					if (appActionModel.verb != AppActionVerb.Continue && appActionManager.ShouldRunAppAction(appActionModel))
					{
                        // Reached only for a verb other than Continue that ShouldRunAppAction
                        // accepts; every other result loads the league directly.
                        ShowAppActionAlert(appActionModel);
					}else{
						_ApplicationManager.ContentManager.LoadLeague();	
					}
				}
			});
		}
	}
}
