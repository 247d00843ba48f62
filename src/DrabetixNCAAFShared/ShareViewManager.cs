using System;
using System.Collections.Generic;
using System.Threading;
using Flurry.Analytics.Portable;
using SelreBex.ValdaLio.Content;
using SelreBex.ValdaLio.Gallery;
using SelreBex.RecordManagerXamarin;
using SelreBex.MiscUtilsXamarin;
using Serilog;
using Plugin.Geolocator.Abstractions;
using Misc = SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// Drives the post-capture share screen. It tracks whether the current capture is already in
	/// the local gallery so repeated taps reuse one gallery item.
	/// </summary>
	public class ShareViewManager : GalleryWebServiceBaseViewManager
	{
		private static readonly string TAG = "ShareViewManager";
		private Timer _ReplayTimer;

		public enum StopPlayingReason : int
		{
			UserStopped		= 0, // User clicked replay button to stop replay
			FinishedPlaying	= 1, // User finished watching replay
			PlaybackFailed	= 2, // Player playback failed
			/// <summary>
			/// The enum values are explicit and the name is logged as the StopReason analytics
			/// value, so renaming members changes the reported data.
			/// </summary>
			AppDismissed	= 3,    // App was dismissed due to system killing the app or user closing the app/switching screens
		};

		private bool HasSharedToLocalGallery 
		{
			get; 
			set; 
		}
		public bool HasSharedToPublicGallery 
		{
			get
			{
				// Derived from the current gallery item; it is false until an item exists and has
				// been published.
				return ( _GalleryItemToOperate == null ) ? false : _GalleryItemToOperate.IsPublished; 
			}
		}

		public bool ShowingTermsPromptViewController
		{
			get;
			set;
		}
		protected 	IShareViewController ViewController
		{
			get { return base.ViewController as IShareViewController; }
		}

		Position _Position = new Position();

		public ShareViewManager(ApplicationManager applicationManager) : base(applicationManager) 
		{
			// 1000 lies outside any valid longitude or latitude (±180 and ±90), so it serves as a
			// no-fix placeholder if the lineup URL is requested before any position was obtained.
			_Position.Longitude = 1000;
			_Position.Latitude = 1000;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();

			// Always reset share state
			HasSharedToLocalGallery 	= false;
			_GalleryItemToOperate 		= null;
		}

		public void OnBackButtonTapped()
		{
			AnalyticsApi.LogEvent ("Share-Back");

			if ( ViewController != null )
			{
				ViewController.Dismiss ();
			}
		}

		public void OnReplayButtonTapped()
		{
			// Record analytics
			AnalyticsApi.LogEvent ("Share-Replay");

			if ( ViewController != null )
			{
				ViewController.StartReplay();
				ViewController.UpdateReplayTimerLabel();
			}
				
			// The timer fires immediately and then every 500 ms on a pool thread, so the label
			// update is marshalled to the UI thread. A second tap disposes the earlier timer
			// before replacing it.
			if ( _ReplayTimer != null )
			{
				_ReplayTimer.Dispose ();
			}
			_ReplayTimer = new Timer ( ( x ) =>
				{
					UpdateReplayTimer();

				}, null, 0, 500 );
		}

		public void OnMessengerButtonTapped()
		{
			if ( ViewController != null )
			{
				// Start sharing in Messenger ASAP, to avoid potential issues regarding opening messenger on a time delay (flagged by Facebook)
				ViewController.ShareMessenger();

				// Record mode
				var mediaType = ( ApplicationManager.Instance.RecordingManager.RecordingMode == RecordingMode.Snapshot ) ? GalleryMediaType.Image : GalleryMediaType.Video;

				// End timed event
				OnUserShared ( true, true, SharedFrom.ShareMessengerShare, mediaType, "com.facebook.messenger", string.Empty );
			}
		}

		public void OnShareToPublicButtonTapped( GalleryMediaType mediaType, string mediaFilePath )
		{
			// Get the mask ids from the current masks in the main view manager
			List<string> masksIds = _ApplicationManager.MainViewManager.CurrentMasks.ConvertAll<string> ( m => m.id );

			// Get the current team id
			var currentTeamId = _ApplicationManager.ContentManager.CurrentTeam.id;

			if ( !HasSharedToPublicGallery )
			{
				// The local save happens at most once per screen. If it already happened, the item
				// saved then is the one that gets published.
				if ( !HasSharedToLocalGallery )
				{
					// Save locally while sharing to public in order to 
					// 1. reward the user for sharing the local current share
					// 2. In case the user saves locally earlier before sharing publicly. We want to share the item recently saved locally, in case user clicked new masks
					_GalleryItemToOperate = _ApplicationManager.GalleryManager.AddLocalGalleryItem( mediaType, mediaFilePath, masksIds, currentTeamId );

					// Mark as shared to local gallery
					HasSharedToLocalGallery = _GalleryItemToOperate != null;
				}
				// This is null when the local save just failed.
				if ( _GalleryItemToOperate != null )
				{
					Log.ForContext("TAG",TAG, false).Information ("Successfully saved local gallery item");
					if ( ViewController != null )
					{
						// The prompt flag is set before verification starts, and only when a view
						// is attached.
						ShowSharePublicPrompt = true;

						// Attempt to verify
						VerifyAndUpload ( SharedFrom.SharePublicShare, _GalleryItemToOperate, success => 
							{
								if ( success ) 
								{
									// Successfully verified and uploaded...
								}
							} );
					}
				}
				else
				{
					// Record failure
					// Failed to save local gallery item
					Log.ForContext("TAG",TAG, false).Error ("Faled to save local gallery item");
					OnUserShared (false, true, SharedFrom.SharePublicShare, mediaType, string.Empty, "Failed to save to local gallery");

					// Let user know
					if (ViewController != null)
					{
						ViewController.ShowSaveLocalGalleryFailedMessage ( Misc.MiscUtils.Localized ("Error", "error"), Misc.MiscUtils.Localized ("Error saving to your gallery. Please make sure you have enough space on your device and try again", "save_local_gallery_failed_message"));
					}
				}
			}
		}

		public void OnShareButtonTapped( GalleryMediaType mediaType, string mediaFilePath )
		{
			// Get the mask ids from the current masks in the main view manager
			List<string> masksIds = _ApplicationManager.MainViewManager.CurrentMasks.ConvertAll<string> ( m => m.id );

			// Get the current team id
			var currentTeamId = ApplicationManager.Instance.ContentManager.CurrentTeam.id;

			// A failed local save returns before the native share view opens. A successful earlier
			// save skips straight to opening it.
			if ( !HasSharedToLocalGallery )
			{
				// First add it to db
				_GalleryItemToOperate = _ApplicationManager.GalleryManager.AddLocalGalleryItem( mediaType, mediaFilePath, masksIds, currentTeamId );

				if ( _GalleryItemToOperate != null )
				{
					Log.ForContext("TAG",TAG, false).Information ("Successfully saved local gallery item");

					// Mark as shared to local gallery
					HasSharedToLocalGallery = true;

				}
				else
				{
					// Record failure
					// Failed to save local gallery item
					Log.ForContext("TAG",TAG, false).Error ("Faled to save local gallery item");
					OnUserShared (false, true, SharedFrom.ShareNativeShare, mediaType, string.Empty, "Failed to save to local gallery");

					// Let user know
					if (ViewController != null)
					{
						ViewController.ShowSaveLocalGalleryFailedMessage ( Misc.MiscUtils.Localized ("Error", "error"), Misc.MiscUtils.Localized ("Error saving to your gallery. Please make sure you have enough space on your device and try again", "save_local_gallery_failed_message"));
					}

					// We just display error message here and exit, since share has already been completed
					return;

				}
			}

			if ( ViewController != null )
			{

				// Allows the possibility of having other applications to extract the video
				// and display the video itself
				ViewController.ShowNativeShareView();

			}

		}	

		public void OnVideoStopped( StopPlayingReason stopReason )
		{
			// Record analytics
			AnalyticsApi.LogEvent ("Share-ReplayStop", new System.Collections.Generic.Dictionary<string, string> {
				{ "StopReason", stopReason.ToString() } 
			});

			// Disposing and clearing the timer stops further label updates. A second stop call is
			// then harmless.
			if ( _ReplayTimer != null )
			{
				_ReplayTimer.Dispose ();
				_ReplayTimer = null;
			}

			if ( ViewController != null )
			{
				ViewController.HideReplayViews();
			}
		}

		public void ShowShareSuccessView()
		{
			Log.ForContext("TAG",TAG, false).Information("ShowShareSuccessView");
			if ( ViewController != null )
			{
				ViewController.ShowShareSuccessView ();
			}
		}

		public void OnShareSuccessCloseButtonTapped()
		{
			AnalyticsApi.LogEvent ("ShareSuccess-Close");

			if ( ViewController != null )
			{
				ViewController.HideShareSuccessView ();
			}
		}

		public void OnLandingBannerButtonTapped()
		{
			AnalyticsApi.LogEvent ("ShareSuccess-LandingBanner");

			Misc.MiscUtils.OpenUrl ( DrabetixNCAAFSharedConstants.Constants.ShareSuccessLandingBannerUrl );
		}

		// Opens the lineup page
		public async void OnLineupBannerButtonTapped()
		{
			// Report the user's location in the request
			var lineUpUrl = string.Empty;

			// Get location if app supports
			var drabetixNCAAFSharedConstants = DrabetixNCAAFSharedConstants.Constants;
			// Only these two flavors fetch a location-specific URL. The others use the fixed
			// lineup URL from constants.
			if ( (drabetixNCAAFSharedConstants.AppFlavor == AppFlavor.OlympicsRio || drabetixNCAAFSharedConstants.AppFlavor == AppFlavor.OlympicsNations ) )
			{
				// Do not gather user's location if denied
				if ( !_ApplicationManager.UserLocationOptedOut )
				{
					ViewController.ShowProgressOverlay(null);
					try
					{
						// The arguments 100 and 10000 are passed to the helper as given. A null
						// result keeps the last known position, or the 1000 placeholder.
						var position = await Misc.MiscUtils.GetGeoLocation ( 100, 10000 );
						if ( position != null )
						{
							_Position = position;
						}

						lineUpUrl = await ApplicationManager.Instance.ContentManager.GetShareSuccessUrlWithLocation ( _Position.Longitude, _Position.Latitude );
					}
					catch ( Exception e )
					{
						// A failure here leaves lineUpUrl empty, which falls through to the
						// connectivity error below. The overlay is still hidden after the catch.
						Log.ForContext("TAG",ShareViewManager.TAG, false).Error (e, string.Empty);
					}
					ViewController.HideProgressOverlay();
				}
			}
			else
			{
				// Gracefully open lineup url from constants
				lineUpUrl = DrabetixNCAAFSharedConstants.Constants.ShareSuccessLineupBannerUrl;
			}

			// This also catches the opted-out case, where no URL was ever fetched.
			if (string.IsNullOrEmpty (lineUpUrl))
			{
				ViewController.ShowSaveLocalGalleryFailedMessage (Misc.MiscUtils.Localized ("Error", "error"), Misc.MiscUtils.Localized ("You must be connected to the internet to use this app.", "download_failed_message"));
				return;
			}

			// Record analytics
			AnalyticsApi.LogEvent ("ShareSuccess-LineupBanner", new System.Collections.Generic.Dictionary<string, string> {
				{ "Url", lineUpUrl } 
			});

			Misc.MiscUtils.OpenUrl ( lineUpUrl );
		}

		private void UpdateReplayTimer()
		{
			Misc.MiscUtils.RunOnUIThread ( () =>
				{
					if ( ViewController != null )
					{
						ViewController.UpdateReplayTimerLabel();
					}

				} );
		}
	}
}
