/*
 * Shows the result of a capture, either a still snapshot or a recorded video, and lets the user
 * replay it, share it through the system share sheet, send it to a public gallery, or finish with
 * an OK result for the messenger option. Lifecycle callbacks and button handlers mostly forward to
 * a ShareViewManager taken from ApplicationManager. That manager calls back through the
 * IShareViewController, IAgeVerificationView and IGalleryWebServiceBaseViewController members to
 * switch views. Most dialog, overlay and location work is passed on to an
 * AndroidGalleryShareUIBase. In video mode a thumbnail covers the hidden video view until a replay
 * starts and its first frame renders.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;

using Java.Interop;

using SelreBex.AuthenticationManagerXamarin;

using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;

using SelreBex.RecordManagerXamarin;

using Serilog;

namespace SelreBex.GarreRio
{
    [Activity(Label = "Share", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme.NoTitleBar")]
    public class ShareActivity : CameraActivity,
        IShareViewController, IAgeVerificationView,
        MediaPlayer.IOnPreparedListener, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnInfoListener, View.IOnTouchListener,
        IGalleryWebServiceBaseViewController
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the application is not initialized, the activity finishes before any view or
            // manager field is set. OnDestroy checks _ShareViewManager for null for this reason.
            if (!ApplicationManager.Instance.IsInitialized)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.activity_share);

            _RecordingManager = ApplicationManager.Instance.RecordingManager;
            _ShareViewManager = ApplicationManager.Instance.ShareViewManager;

            ShareUIBase = new AndroidGalleryShareUIBase(this);

            _ShareViewManager.OnCreate();

            VideoPlaybackView = FindViewById<CenterCropVideoView>(Resource.Id.share_video_view);
            SnapshotImageView = FindViewById<ImageView>(Resource.Id.share_snapshot_view);
            ShareContainerView = FindViewById(Resource.Id.share_container_layout);
            ShareSuccessContainerView = FindViewById(Resource.Id.share_success_container);
            ReplayContainerView = FindViewById(Resource.Id.share_replay_mask_layout);

            ReplayButton = FindViewById<ImageButton>(Resource.Id.replay_button);
            ReplayTimerLabel = FindViewById<TextView>(Resource.Id.share_replay_timer_label);

            ShareToPublicBackgroundImage = FindViewById<ImageView>(Resource.Id.share_to_public_background_image);
            ShareToPublicButton = FindViewById<ImageButton>(Resource.Id.share_public_button);
            NativeShareButton = FindViewById<ImageButton>(Resource.Id.share_button);

            MessengerShareButton = FindViewById<Button>(Resource.Id.messenger_share_button);

            // The DieHardFan flavour offers the public-gallery button. Every other flavour offers
            // the messenger button instead, which reports its taps to the manager.
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan)
            {
                MessengerShareButton.Visibility = ViewStates.Gone;
                ShareToPublicButton.Visibility = ViewStates.Visible;
            }
            else
            {
                MessengerShareButton.Visibility = ViewStates.Visible;
                ShareToPublicButton.Visibility = ViewStates.Gone;

                MessengerShareButton.Click += delegate
                {
                    _ShareViewManager.OnMessengerButtonTapped();
                };
            }

            // Snapshot mode shows the stored bitmap directly and has no replay. If the last
            // snapshot is not an Android Bitmap, the as cast yields null and the image view is
            // left empty.
            if (_RecordingManager.RecordingMode == RecordingMode.Snapshot)
            {
                ReplayContainerView.Visibility = ViewStates.Gone;
                SnapshotImageView.Visibility = ViewStates.Visible;
                ReplayButton.Visibility = ViewStates.Gone;
                SnapshotImageView.SetImageBitmap(_RecordingManager.GetLastSnapshot() as Android.Graphics.Bitmap);
            }
            else
            {
                // Video mode loads the recorded file for playback. This activity receives the
                // prepare and completion events, which it uses to size the view and to report the
                // end of playback.
                var videoUri = Android.Net.Uri.Parse(_RecordingManager.GetRecordPath());
                VideoPlaybackView.SetOnPreparedListener(this);
                VideoPlaybackView.SetOnCompletionListener(this);
                VideoPlaybackView.SetVideoURI(videoUri);
                VideoPlaybackView.Clickable = true;
                // Touch fires for every motion event, not only for a finished tap, so one touch
                // may report a stop more than once.
                VideoPlaybackView.Touch += delegate (object sender, View.TouchEventArgs e)
                {
                    _ShareViewManager.OnVideoStopped(ShareViewManager.StopPlayingReason.UserStopped);
                };

                // Until a replay, the video view stays hidden under the snapshot view, which shows
                // a video thumbnail. Tapping that image asks the manager for a replay.
                ReplayContainerView.Visibility = ViewStates.Gone;
                SnapshotImageView.Visibility = ViewStates.Visible;
                ReplayButton.Visibility = ViewStates.Visible;

                // Rewinds to the first frame so the first replay starts at zero.
                VideoPlaybackView.SeekTo(0);

                // Loads a frame of the video into the snapshot view without blocking. OnInfo hides
                // that view once real video frames render.
                SetVideoThumbnail(_RecordingManager.GetRecordPath());

                SnapshotImageView.Clickable = true;
                SnapshotImageView.Touch += delegate (object sender, View.TouchEventArgs e)
                {
                    _ShareViewManager.OnReplayButtonTapped();
                };
            }

            // Both modes start on the share layout with the video view hidden. StartReplay is the
            // only place that makes it visible.
            ShareContainerView.Visibility = ViewStates.Visible;
            VideoPlaybackView.Visibility = ViewStates.Gone;

            // Hands the manager this activity as two of its view interfaces. OnExit in OnDestroy
            // is the matching call.
            _ShareViewManager.OnEnter(this, this);

            // Setup the share success view.
            SetupShareSuccessView();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Cleared on each start. ShowAuthUI sets it while the authentication UI covers this
            // activity.
            _ShowingAuthUI = false;
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Only video mode has playback state. The position in milliseconds is kept in
            // VideoPosition for OnResume, and the video view is hidden again.
            if (_RecordingManager.RecordingMode == RecordingMode.Video)
            {
                VideoPosition = VideoPlaybackView.CurrentPosition;
                VideoPlaybackView.Pause();
                VideoPlaybackView.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Seeks back to the saved position, then returns to the share layout with the
            // thumbnail covering the video view.
            if (_RecordingManager.RecordingMode == RecordingMode.Video)
            {
                VideoPlaybackView.SeekTo(VideoPosition);
                ((IShareViewController)this).HideReplayViews();
                SnapshotImageView.Visibility = ViewStates.Visible;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (_ShowingAuthUI)
            {
                // auth ui is showing. activity was hidden behind authui. 
                // don't finish
                return;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Null when OnCreate returned early because the application was not initialized.
            if (_ShareViewManager != null)
            {
                _ShareViewManager.OnExit();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (ShareUIBase != null)
            {
                // ShareRequestCode is the only result forwarded to ShareUIBase. Results with any
                // other code are ignored here.
                if (requestCode == AndroidGalleryShareUIBase.ShareRequestCode)
                {
                    ShareUIBase.OnShareActivityResult(resultCode, data, false);
                }
            }
        }

        /// <summary>
        /// The back key never finishes the activity directly. When the success view is visible, it
        /// is reported to the manager as a close of that view; otherwise it is reported as a plain
        /// back tap. An Invisible success view counts as not shown.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ShareSuccessContainerView.Visibility == ViewStates.Visible)
            {
                ApplicationManager.Instance.ShareViewManager.OnShareSuccessCloseButtonTapped();
            }
            else
            {
                ApplicationManager.Instance.ShareViewManager.OnBackButtonTapped();
            }
        }

        /// <summary>
        /// Being async void, this returns to OnCreate at the first await, so an exception from the
        /// thumbnail task does not reach the caller. Disposing the wrapper after setting it
        /// releases only the .NET handle to the Java bitmap.
        /// </summary>
        private async void SetVideoThumbnail(String url)
        {
            using (var thumbnail = await ShareActivity.GetVideoThumbnail(url))
            {
                SnapshotImageView.SetImageBitmap(thumbnail);
            }
        }

        private static System.Threading.Tasks.Task<Bitmap> GetVideoThumbnail(String url)
        {
            // Decodes a full-screen sized frame of the video at the given path off the UI thread.
            return ThumbnailUtils.CreateVideoThumbnailAsync(url, ThumbnailKind.FullScreenKind);
        }

        private void SetupShareSuccessView()
        {
            // The DieHardFan flavour hides three logo views. The other listed flavours, and any
            // flavour not listed, keep the layout's own visibility.
            switch (DrabetixNCAAFSharedConstants.Constants.AppFlavor)
            {
                case AppFlavor.DieHardFan:
                    FindViewById(Resource.Id.share_success_dhf_logos).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.share_success_mexi_vs_world_logos).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.share_success_drabetix_logo).Visibility = ViewStates.Gone;
                    break;
                case AppFlavor.MexicanNationalTeam:
                case AppFlavor.OlympicsRio:
                case AppFlavor.OlympicsNations:
                    break;
            }

            // Texts come from the content manager's app strings and are set even on the views
            // hidden above.
            FindViewById<CustomFontTextView>(Resource.Id.share_success_title_label).Text = ApplicationManager.Instance.ContentManager.AppStrings.shareSuccessTitle;

            FindViewById<CustomFontTextView>(Resource.Id.share_success_dhf_logos).Text = ApplicationManager.Instance.ContentManager.AppStrings.logoLine1;
            FindViewById<CustomFontTextView>(Resource.Id.share_success_mexi_vs_world_logos).Text = ApplicationManager.Instance.ContentManager.AppStrings.logoLine2;

            // The two logo views report landing and lineup banner taps to the manager.
            FindViewById(Resource.Id.share_success_drabetix_logo).Click += delegate {
                _ShareViewManager.OnLandingBannerButtonTapped();
            };

            FindViewById(Resource.Id.share_success_nrl_logo).Click += delegate {
                _ShareViewManager.OnLineupBannerButtonTapped();
            };

            // Add tap functionality to make sure views that are timed out don't get tapped on.
            ShareSuccessContainerView.SetOnTouchListener(this);
        }

        /// <summary>
        /// Export exposes the method to Java under this name so the layout can name it as a click
        /// handler. The name must match the layout attribute.
        /// </summary>
        [Export("OnShareReplayStopClicked")]
        public void OnShareReplayStopClicked(View v)
        {
            _ShareViewManager.OnVideoStopped(ShareViewManager.StopPlayingReason.UserStopped);
        }

        [Export("OnShareBackButtonClicked")]
        public void OnShareBackButtonClicked(View v)
        {
            _ShareViewManager.OnBackButtonTapped();
        }

        [Export("OnShareReplayClicked")]
        public void OnShareReplayClicked(View v)
        {
            _ShareViewManager.OnReplayButtonTapped();
        }

        /// <summary>
        /// Builds a file path and media type for the manager. A snapshot is written as a JPEG at
        /// quality 85 to Image.jpg in the public data folder, replacing any earlier file.
        /// OnShareButtonTapped writes the same file, so the latest write wins. A video uses the
        /// recorded path as it is.
        /// </summary>
        [Export("OnShareSharePublicButtonClicked")]
        public void OnShareToPublicButtonTapped(View v)
        {
            if (ApplicationManager.Instance.ShareViewManager.HasSharedToPublicGallery)
            {
                // Hacky, but we've already shared. No need to re-open up the ShareOverlay
                return;
            }

            String mediaPath;
            GalleryMediaType mediaType;

            if (_RecordingManager.RecordingMode == RecordingMode.Snapshot)
            {
                // Save bitmap
                var path = System.IO.Path.Combine(SelreBex.MiscUtilsXamarin.FileSystemUtils.GetPublicDataPath(), "Image.jpg");

                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                // A null or non-Bitmap snapshot makes Compress throw, and the catch below logs it.
                var bm = _RecordingManager.GetLastSnapshot() as Android.Graphics.Bitmap;
                try
                {
                    using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                    {
                        bm.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 85, stream);
                    }

                    Log.ForContext("TAG", TAG).Information("Save image succeeded for {FileName}", path);

                }
                catch (System.Exception e)
                {
                    // Any failure while writing ends the tap here, and the manager is not called.
                    Log.ForContext("TAG", TAG).Error(e, "Save image failed for {FileName}", path);
                    return;
                }

                mediaPath = path;
                mediaType = GalleryMediaType.Image;
            }
            else
            {
                mediaPath = _RecordingManager.GetRecordPath();
                mediaType = GalleryMediaType.Video;
            }

            // Only DieHardFan shows the success background while sharing. The close callback in
            // ShowShareRemotelyPrompt hides it again.
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan)
            {
                // Set this without an animation since it will disrupt the native share sheet.
                ShareToPublicBackgroundImage.Visibility = ViewStates.Visible;
                ShareToPublicBackgroundImage.SetImageResource(Resource.Drawable.background_share_success);
            }

            _ShareViewManager.OnShareToPublicButtonTapped(mediaType, mediaPath);
        }


        /// <summary>
        /// Prepares the file the same way as the public-share handler, but has no already-shared
        /// guard and sets no background image. It then reports a native share to the manager.
        /// </summary>
        [Export("OnShareShareClicked")]
        public void OnShareButtonTapped(View v)
        {
            String mediaPath;
            GalleryMediaType mediaType;

            if (_RecordingManager.RecordingMode == RecordingMode.Snapshot)
            {
                // Save bitmap
                var path = System.IO.Path.Combine(SelreBex.MiscUtilsXamarin.FileSystemUtils.GetPublicDataPath(), "Image.jpg");

                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                var bm = _RecordingManager.GetLastSnapshot() as Android.Graphics.Bitmap;
                try
                {
                    using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                    {
                        bm.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 85, stream);
                    }

                    Log.ForContext("TAG", TAG).Information("Save image succeeded for {FileName}", path);

                }
                catch (System.Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "Save image failed for {FileName}", path);
                    return;
                }

                mediaPath = path;
                mediaType = GalleryMediaType.Image;
            }
            else
            {
                mediaPath = _RecordingManager.GetRecordPath();
                mediaType = GalleryMediaType.Video;
            }

            _ShareViewManager.OnShareButtonTapped(mediaType, mediaPath);
        }

        #region IShareViewController
        /// <summary>
        /// Swaps the share layout for the replay mask and starts the already loaded video. The
        /// thumbnail stays on top until OnInfo sees the first rendered frame.
        /// </summary>
        void IShareViewController.StartReplay()
        {
            ShareContainerView.Visibility = ViewStates.Gone;
            ReplayContainerView.Visibility = ViewStates.Visible;

            VideoPlaybackView.Visibility = ViewStates.Visible;
            VideoPlaybackView.Start();
        }

        /// <summary>
        /// Returns from replay to the share layout. Pause and rewind each depend on what the view
        /// reports it can do, so a video that cannot seek backward keeps its current position.
        /// </summary>
        void IShareViewController.HideReplayViews()
        {
            ReplayContainerView.Visibility = ViewStates.Gone;
            ShareContainerView.Visibility = ViewStates.Visible;

            if (VideoPlaybackView.CanPause())
            {
                VideoPlaybackView.Pause();
            }

            if (VideoPlaybackView.CanSeekBackward())
            {
                VideoPlaybackView.SeekTo(0);
            }
        }

        void IShareViewController.UpdateReplayTimerLabel()
        {
            // Milliseconds become whole seconds by integer division. A position of 7500 and a
            // duration of 15200 give 7 and 15, shown as 0:07 / 0:15. Values of 100 seconds or more
            // print three digits after the fixed 0:.
            var currentTime = VideoPlaybackView.CurrentPosition / 1000;
            var duration = VideoPlaybackView.Duration / 1000;

            ReplayTimerLabel.Text = String.Format(ReplayTimerFormatString,
                                                  currentTime.ToString("D2"),
                                                  duration.ToString("D2"));
        }

        void IShareViewController.ShowSaveLocalGalleryFailedMessage(string title, string message)
        {
            var alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);
            // The OK button only closes the dialog.
            alert.SetPositiveButton(MiscUtils.Localized("OK", "ok", null), (s, e) =>
            {
            });
            alert.Show();
        }

        void IShareViewController.ShowNativeShareView()
        {
            var path = _RecordingManager.GetRecordPath();
            // The media type follows the recording mode, and the path comes from the recording
            // manager in both cases.
            var type = _RecordingManager.RecordingMode == RecordingMode.Snapshot ? GalleryMediaType.Image : GalleryMediaType.Video;

            ShareUIBase.ShowNativeShareView(true, type, path);
        }

        void IShareViewController.ShareMessenger()
        {
            // Finishes with Result.Ok, while Dismiss finishes with Result.Canceled, so a caller
            // can tell the two exits apart.
            SetResult(Result.Ok);
            FinishInternalActivity();
        }

        void IShareViewController.ShowShareSuccessView()
        {
            ShareContainerView.Visibility = ViewStates.Gone;
            ShareSuccessContainerView.Visibility = ViewStates.Visible;
        }

        void IShareViewController.HideShareSuccessView()
        {
            ShareContainerView.Visibility = ViewStates.Visible;
            // Invisible keeps the layout space. OnBackPressed then treats the success view as
            // closed because it checks for Visible.
            ShareSuccessContainerView.Visibility = ViewStates.Invisible;
        }
        #endregion
        #region IAgeVerificationViewDelegate
        void IAgeVerificationView.PromptUserForAge(string message, Action<DateTime> result)
        {
            ShareUIBase.PromptUserForAge(message, result);
        }

        void IAgeVerificationView.ShowMinimumAgeErrorMessage(string title, string message)
        {
            ShareUIBase.ShowMinimumAgeErrorMessage(title, message);
        }
        #endregion

        #region IGalleryWebServiceBaseViewController
        void IGalleryWebServiceBaseViewController.ShowShareRemotelyPrompt(string title, string message, Action<ShareRemotelyResult> result)
        {
            // Share controls are hidden while the prompt is open.
            ShareToPublicButton.Visibility = ViewStates.Gone;
            NativeShareButton.Visibility = ViewStates.Gone;
            ReplayButton.Visibility = ViewStates.Gone;

            ShareUIBase.ShowShareRemotelyPrompt(title, 
                                                message, 
                                                result,
                                                () =>
                                                {
                                                    ShareToPublicBackgroundImage.Visibility = ViewStates.Gone;
                                                    NativeShareButton.Visibility = ViewStates.Visible;
                                                    ShareToPublicButton.Visibility = ViewStates.Visible;

                                                    var rm = ApplicationManager.Instance.RecordingManager;
                                                    if (rm.RecordingMode == RecordingMode.Video)
                                                    {
                                                        ReplayButton.Visibility = ViewStates.Visible;
                                                    }
                                                });
        }

        void IGalleryWebServiceBaseViewController.ShowProgressOverlay(string message)
        {
            ShareUIBase.ShowProgressOverlay(message);
        }

        void IGalleryWebServiceBaseViewController.HideProgressOverlay()
        {
            ShareUIBase.HideProgressOverlay();
        }

        void IGalleryWebServiceBaseViewController.ShowToastOverlay(string message)
        {
            ShareUIBase.ShowToastOverlay(message);
        }

        void IGalleryWebServiceBaseViewController.ShowPublicShareSuccessOverlay(string message)
        {
            ShareUIBase.ShowPublicShareSuccessOverlay(message);
        }

        void IGalleryWebServiceBaseViewController.ShowAuthUI(Object ui)
        {
            // Set before the UI is shown so OnStop can see that the activity is hidden behind it.
            // OnStart clears it.
            _ShowingAuthUI = true;
            ShareUIBase.ShowAuthUI(ui);
        }

        void IGalleryWebServiceBaseViewController.HideAuthUI()
        {
            ShareUIBase.HideAuthUI();
        }


        void IGalleryWebServiceBaseViewController.UploadStarted()
        {
            // Paired with ReleaseScreenOn in UploadFinished, which keeps the screen on for the
            // length of an upload.
            KeepScreenOn();

            ShareUIBase.UploadStarted();
        }

        void IGalleryWebServiceBaseViewController.UploadFinished()
        {
            ReleaseScreenOn();

            ShareUIBase.UploadFinished();
        }

        void IGalleryWebServiceBaseViewController.EnableLocationManager(Action<Dictionary<string, string>> updateAction)
        {
            ShareUIBase.EnableLocationManager(updateAction);
        }

        void IGalleryWebServiceBaseViewController.DisableLocationManager()
        {
            ShareUIBase.DisableLocationManager();
        }

        void IGalleryWebServiceBaseViewController.Dismiss()
        {
            SetResult(Result.Canceled);
            FinishInternalActivity();
        }

        #endregion
        #region MediaPlayer.IOnPreparedListener / MediaPlayer.IOnCompletionListener

        public void OnPrepared(MediaPlayer mp)
        {
            Log.ForContext("TAG", TAG).Debug("OnPrepared");
            // Attaches the info listener to the prepared MediaPlayer; it drives OnInfo below.
            mp.SetOnInfoListener(this);
            // Passes the video's size to the center-crop view for its scaling.
            VideoPlaybackView.SetVideoDimentions(mp.VideoWidth, mp.VideoHeight);
        }

        public void OnCompletion(MediaPlayer mp)
        {
            Log.ForContext("TAG", TAG).Debug("OnCompletion");
            // A natural end of playback is reported with its own reason, separate from a user
            // stop.
            _ShareViewManager.OnVideoStopped(ShareViewManager.StopPlayingReason.FinishedPlaying);
        }

        public bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra)
        {
            // When the first frame is drawn, the thumbnail on top is hidden so the video shows,
            // and returning true marks the event handled. Other info events are left unhandled.
            if (what == MediaInfo.VideoRenderingStart)
            {
                SnapshotImageView.Visibility = ViewStates.Gone;
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region View.IOnTouchListener
        /// <summary>
        /// Returning true consumes every touch that reaches the success container itself, so the
        /// event goes no further.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            // Do nothing. Fix for tapping on the screen after timeout happening.
            return true;
        }
        #endregion

        /// <summary>
        /// Receives the dialog, overlay, share-sheet, authentication and location calls that the
        /// interface members pass on.
        /// </summary>
        AndroidGalleryShareUIBase ShareUIBase { get; set; }

        CenterCropVideoView VideoPlaybackView { get; set; }
        View ReplayContainerView { get; set; }
        View ShareContainerView { get; set; }
        View ShareSuccessContainerView { get; set; }
        ImageView SnapshotImageView { get; set; }

        ImageButton ReplayButton { get; set; }
        TextView ReplayTimerLabel { get; set; }

        ImageView ShareToPublicBackgroundImage { get; set; }

        ImageButton ShareToPublicButton { get; set; }

        ImageButton NativeShareButton { get; set; }

        private Button MessengerShareButton { get; set; }

        private RecordingManager _RecordingManager;
        private ShareViewManager _ShareViewManager;

        /// <summary>
        /// True while the authentication UI is shown over this activity.
        /// </summary>
        private bool _ShowingAuthUI;

        /// <summary>
        /// Playback position in milliseconds, saved in OnPause and restored in OnResume.
        /// </summary>
        Int32 VideoPosition { get; set; }

        /// <summary>
        /// Filled with two zero-padded second counts by UpdateReplayTimerLabel.
        /// </summary>
        private static readonly String ReplayTimerFormatString = "0:{0} / 0:{1}";

        private static readonly String TAG = "ShareActivity";
    }
}
