/*
 * Runs the main camera screen and is the screen the launcher opens. OnCreate first decides whether
 * the activity should dismiss itself: it does when a URL-scheme or push-notification launch
 * arrives while the app is already initialized. It then wires views and gesture listeners, and
 * either starts the splash flow and billing connection on first run or starts face painting and
 * the store audit. The shared MainViewManager and SidebarViewManager drive the screen through the
 * IMainViewController and ISidebarViewController methods it implements, while taps, long presses,
 * swipes and drawer changes are forwarded back to them. Child screens return through
 * OnActivityResult, where request codes pick the next step, such as sharing recorded media to
 * Messenger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using SelreBex.MiscUtilsXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using SelreBex.DrabetixNCAAFShared;
using Android.Views.Animations;
using SelreBex.RecordManagerXamarin;
using Flurry.Analytics.Portable;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using AndroidHUD;
using AuditApp.Common;
using Serilog;
using Xamarin.Facebook.Messenger;
using Xamarin.Facebook.AppEvents;
using AuditApp.Android;
using SelreBex.ProductManagerXamarin;

namespace SelreBex.GarreRio
{
    /// <summary>
    /// Besides being the portrait-only launcher, the activity answers pick intents carrying either
    /// of the two Messenger platform categories, and view intents whose scheme is the
    /// main_url_scheme resource. OnCreate recognises these launches through the intent data and the
    /// Messenger share context.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.NoTitleBar", Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Android.Content.Intent.ActionPick }, Categories = new[] { Android.Content.Intent.CategoryDefault, "com.facebook.orca.category.PLATFORM_THREAD_20150311" })]
    [IntentFilter(new[] { Android.Content.Intent.ActionPick }, Categories = new[] { Android.Content.Intent.CategoryDefault, "com.facebook.orca.category.PLATFORM_THREAD_20150314" })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "@string/main_url_scheme")]
    public class MainActivity : LiveActivity, IMainViewController, ISidebarViewController
	{
		#region public methods
		public MainActivity ()
		{
		}

	    // Base back handling runs first, then the inherited _TransitioningActivity flag is
	    // cleared.
	    public override void OnBackPressed()
	    {
	        base.OnBackPressed();

	        _TransitioningActivity = false;
	    }

        // These codes separate child results in OnActivityResult. ShareToMessengerRequestCode is
        // only handed to MessengerUtils.ShareToMessenger and has no case in the switch, so that
        // result reaches only the base handler.
        const int SplashRequestCode = 1;
        const int ShareRequestCode = 2;
        const int ShareToMessengerRequestCode = 3;
        const int TeamsRequestCode = 4;

	    // bool for whether we should dismiss the Activity immediately i.e. if the application scheme is used to open the App
	    bool _ShouldDismissActivity;

        // flag for whether we are recording or not (so we know to release the capture button when we pause)
        bool _IsRecording;

	    // The order matters here: the content view must exist before InitializeUI looks up views,
	    // and the Facebook logger and Messenger context are set before anything can share or log.
	    protected override void OnCreate (Bundle savedInstanceState)
		{
            base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.MainView);


            _FacebookEventsLogger = AppEventsLogger.NewLogger(this, DrabetixNCAAFSharedConstants.Constants.FacebookAppId);

            // Messenger Messaging
            _MessengerShareContext = MessengerShareContext.FromIntent(Intent);
            if(_MessengerShareContext != null && _MessengerShareContext.ThreadParams != null)
            {
                MessengerContextMetadata metadata = MessengerContextMetadata.MetadataWithContextString(_MessengerShareContext.ThreadParams.Metadata);
                if (metadata != null && !string.IsNullOrEmpty(metadata.TeamId))
                {
                }
            }

            bool dismissActivity = false;
            // DataString is null for ordinary launcher starts, so it is checked before the prefix
            // test against the scheme string from resources.
            if(Intent.DataString != null && Intent.DataString.StartsWith(Resources.GetString(Resource.String.main_url_scheme)))
            {
                dismissActivity = true;
            }
            else if (Intent.GetBooleanExtra(RemoteNotificationManagerAndroid.LaunchedFromPushNotificationKey, false))
            {
                // The push-notification extra defaults to false, so an intent without it does not
                // mark the activity for dismissal.
                dismissActivity = true;
            }

            // Dismissal only happens when the app is already initialized. For example, a
            // URL-scheme launch into a cold app gives true && false = false, so the normal splash
            // flow runs instead of finishing at once.
            _ShouldDismissActivity = dismissActivity && ApplicationManager.Instance.IsInitialized;
            // Notifications are removed on every create, whichever path launched the activity.
            ApplicationManager.Instance.RemoteNotificationManager.RemoveNotification();
            // UI elements
		    InitializeUI();
            // This must follow InitializeUI, because it uses CaptureButton and SidebarCloseButton,
            // which InitializeUI assigns.
            InitGestureListeners();

            // Referral sources are set before the session is measured, and both happen on every
            // create.
            ApplicationManagerAndroid.Instance.MobileAppTracker.SetReferralSources(this);
            ApplicationManagerAndroid.Instance.MobileAppTracker.MeasureSession();
            // On first run the splash screen is started for result and its outcome is handled in
            // the SplashRequestCode case. Only an already-initialized app starts face painting and
            // runs the store audit here.
            if(!ApplicationManager.Instance.IsInitialized)
            {
                StartSplashActivity();

                InitProductManager();
            }
            else
            {
                ApplicationManager.Instance.FacePaintManager.Start();
                // The handler is attached before Run, so a not-found event raised during Run still
                // reaches OnAppStoreNotFound. OnDestroy detaches it.
                AndroidPlaystoreAudit.Instance.AppStoreNotFound += OnAppStoreNotFound;
                AndroidPlaystoreAudit.Instance.Run(this);
            }
		}

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            //this is a hack to keep the capture button on the screen when the sidebar is displayed over it
            View layerButtons = FindViewById(Resource.Id.layerButtonsContainer);
            // The value is the screen width in raw pixels, read when the window attaches. Because
            // the activity is portrait-only, this is the portrait width.
            layerButtons.LayoutParameters.Width = Resources.DisplayMetrics.WidthPixels;   
        }

        protected override void OnStart ()
		{
            base.OnStart ();

            // While the app is uninitialized the splash activity is in front, so the managers are
            // not entered. OnStop uses the same test to skip OnExit.
            if (!ApplicationManager.Instance.IsInitialized)
            {
                return;
            }

            // The flag stays set, so OnStop skips the OnExit of managers this finishing activity
            // never entered.
            if (_ShouldDismissActivity)
            {
                FinishInternalActivity ();
            }
            else
            {
                // The label is hidden before OnEnter, so it appears only if the manager later
                // calls ShowInitialCaptureInstructionText.
                CaptureInstructionsLabel.Visibility = ViewStates.Invisible;
                ApplicationManager.Instance.MainViewManager.OnEnter (this);
                ApplicationManager.Instance.SidebarViewManager.OnEnter (this);
            }
		}

        protected override void OnResume()
        {
            base.OnResume();
            // Activation here pairs with the DeactivateApp call in OnPause, so app events see each
            // foreground span.
            AppEventsLogger.ActivateApp(this, DrabetixNCAAFSharedConstants.Constants.FacebookAppId);
        }

        protected override void OnPause()
        {
            base.OnPause();
            AppEventsLogger.DeactivateApp(this, DrabetixNCAAFSharedConstants.Constants.FacebookAppId);
            // This is the activity's own flag, set by UpdateViewsForRecording. If the screen
            // pauses mid-recording, the manager gets a cancel rather than an up event, and the
            // flag is cleared so a later pause does not cancel again.
            if (_IsRecording)
            {
                ApplicationManager.Instance.MainViewManager.OnCaptureButtonLongPressCancel();
                _IsRecording = false;
            }
        }

        protected override void OnStop ()
		{
            base.OnStop ();

            // These are the same conditions OnStart uses to skip OnEnter, so OnExit only runs for
            // managers that were entered. The managers exit in the reverse order of OnStart.
            if (!ApplicationManager.Instance.IsInitialized || _ShouldDismissActivity)
            {
                return;
            }

            ApplicationManager.Instance.SidebarViewManager.OnExit ();
            ApplicationManager.Instance.MainViewManager.OnExit ();
		}

		protected override void OnDestroy ()
		{
            // The audit is a shared instance, so leaving the handler attached would keep this
            // destroyed activity referenced by its event.
            AndroidPlaystoreAudit.Instance.AppStoreNotFound -= OnAppStoreNotFound;
			DrawerLayout.DrawerStateChanged -= OnDrawerStateChanged;
			base.OnDestroy ();
			// The HUD is dismissed after base teardown so that no progress overlay outlives the
			// activity.
			AndHUD.Shared.Dismiss ();
		}

		protected override void OnNewIntent(Intent intent)
		{
			// Replacing Intent makes later reads see the new launch. The Messenger context is
			// rebuilt because ShareToMessenger reads its Picking flag. The dismissal flag is not
			// recomputed here.
			Intent = intent;
            _MessengerShareContext = MessengerShareContext.FromIntent(Intent);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
            base.OnActivityResult (requestCode, resultCode, data);

			switch (requestCode) {
			// The splash result code is ignored. With a current team, or exactly one team,
			// calibration opens next. Otherwise the teams picker opens; for example, with three
			// teams and none chosen, the picker opens and its result comes back under
			// TeamsRequestCode.
			case SplashRequestCode:
				if (ApplicationManager.Instance.ContentManager.CurrentTeam != null ||
				    ApplicationManager.Instance.ContentManager.NumTeams == 1) {
					((ISidebarViewController)this).ShowCalibrationView ();
				} else {
					((ISidebarViewController)this).ShowTeamsView();
				}
				break;
			case ShareRequestCode:
				// Only an Ok result from ShareActivity continues to the Messenger share. A cancel
				// just returns to the camera.
				if(resultCode == Result.Ok)
				{
					ShareToMessenger();
				}
				break;
			case TeamsRequestCode:
			    // After the teams picker, calibration is opened only when the app is not yet
			    // calibrated and the picker returned Ok. An already-calibrated app simply stays on
			    // the camera.
			    if(!ApplicationManager.Instance.IsCalibrated)
			    {
			        if(resultCode == Result.Ok)
                    {
                        ((ISidebarViewController) this).ShowCalibrationView();
                    }
			    }
			    break;
			}
		}

        #endregion

        #region activity exports
        // Export exposes the method to Java under this name, so the layout can bind the button's
        // click to it by name.
        [Java.Interop.Export ("OnCaptureButtonTapped")]
		public void OnCaptureButtonTapped (View v)
		{
            // Any overlay state other than Gone means the swipe tutorial is showing, and while it
            // shows the tap is swallowed. The camera and sidebar toggles below use the same rule.
            if(SwipeOverlayView.Visibility == ViewStates.Gone)
            {
                ApplicationManager.Instance.MainViewManager.OnCaptureButtonTapped();
            }
		}

		[Java.Interop.Export ("OnMasksButtonTapped")]
		public void OnMasksButtonTapped (View v)
		{
		    if (DrabetixNCAAFSharedConstants.Constants.AppFlavor != AppFlavor.Faces)
		    {
		        //don't do anything for Faces flavor. We only need it to provide the layout.
		        ApplicationManager.Instance.MainViewManager.OnMasksButtonTapped ();
		    }
		}

		[Java.Interop.Export ("OnToggleCameraButtonTapped")]
		public void OnToggleCameraButtonTapped (View v)
		{
            if (SwipeOverlayView.Visibility == ViewStates.Gone)
            {
                ApplicationManager.Instance.MainViewManager.OnToggleCameraButtonTapped();
            }
		}

		[Java.Interop.Export ("OnToggleSidebarButtonTapped")]
		public void OnToggleSidebarButtonTapped (View v)
		{
            if (SwipeOverlayView.Visibility == ViewStates.Gone)
            {
                ApplicationManager.Instance.MainViewManager.OnToggleSidebarButtonTapped();
            }
		}

		// This button has no tutorial check. The same manager call is also wired to
		// SidebarCloseButton.Click in InitGestureListeners.
		[Java.Interop.Export ("OnCloseButtonTapped")]
		public void OnCloseButtonTapped (View v)
		{
			ApplicationManager.Instance.SidebarViewManager.OnCloseButtonTapped ();
		}

		#endregion
		#region IMainViewController implementation

		void IMainViewController.ShowInitialCaptureInstructionText ()
		{
			// Visibility follows the manager's ShowCaptureInstructions flag. The alpha is then
			// reset to 0 so the 500 ms fade below always starts from transparent, even when the
			// label stays invisible.
			CaptureInstructionsLabel.Visibility = (ApplicationManager.Instance.MainViewManager.ShowCaptureInstructions ? ViewStates.Visible : ViewStates.Invisible);
			CaptureInstructionsLabel.Alpha = 0f;
			var animate = ObjectAnimator.OfFloat (CaptureInstructionsLabel, "alpha", new[]{
				CaptureInstructionsLabel.Alpha,
				1f
			});
			animate.SetDuration (500);
			animate.Start ();
		}

		void IMainViewController.ShowSwipeTutorial()
		{
            // Once the overlay is visible, capture, camera-toggle and sidebar-toggle taps are
            // ignored until HideSwipeTutorial sets it back to Gone.
            LoadAppSpecificTutorialView();
		}

        void IMainViewController.HideSwipeTutorial()
        {
            SwipeOverlayView.Visibility = ViewStates.Gone;
        }

		void IMainViewController.UpdateViewForCountdown (bool countdown)
		{
			// Countdown uses Invisible, which keeps the controls' layout space. Recording, in
			// UpdateViewsForRecording, uses Gone instead.
			if (countdown) {
				CountdownView.Visibility = ViewStates.Visible;
				ToggleSidebarButton.Visibility = ViewStates.Invisible;
				ToggleCameraButton.Visibility = ViewStates.Invisible;
				UpdateMaskButtonVisibility(ViewStates.Invisible);
			} else {
				CountdownView.Visibility = ViewStates.Gone;
				ToggleSidebarButton.Visibility = ViewStates.Visible;
				ToggleCameraButton.Visibility = ViewStates.Visible;
                UpdateMaskButtonVisibility(ViewStates.Visible);
            }
		}

		void IMainViewController.UpdateCountdown (int count)
		{
			CountdownCountTextView.Text = count.ToString ();
		}

        void IMainViewController.UpdateRecordTimerLabel(String text, float percentComplete)
        {
			// percentComplete is a fraction of the bar's maximum, and the int cast truncates. For
			// example, with Max 100 and 0.427, the progress is 42.
			RecordingProgressBar.Progress = (int)(percentComplete * RecordingProgressBar.Max);
            RecordingTimerLabel.Text = text;
        }

        void IMainViewController.ShowShareView ()
        {
			// Started for result, so the ShareRequestCode case can decide whether to go on to
			// Messenger.
			StartInternalActivityForResult (typeof (ShareActivity), ShareRequestCode);
        }

		void IMainViewController.ShowRecordingFailedMessage (string title, string message)
		{
			// The dialog cannot be cancelled with back or an outside touch. Only the neutral
			// button closes it, and with a null listener that button just dismisses.
			new AlertDialog.Builder(this)
				.SetCancelable(false)
				.SetTitle(title)
				.SetMessage(message)
				.SetNeutralButton (MiscUtils.Localized("OK", "ok", null), (IDialogInterfaceOnClickListener)null)
				.Show();
						 
		}

		void IMainViewController.UpdateViewsForRecording (bool recording, bool showCaptureInstructions)
        {
            // The stored flag lets OnPause cancel a recording that is still running.
            _IsRecording = recording;
			if (_IsRecording) {
				ToggleSidebarButton.Visibility = ViewStates.Gone;
				ToggleCameraButton.Visibility = ViewStates.Gone;
				UpdateMaskButtonVisibility(ViewStates.Gone);
				RecordingProgressBar.Visibility = ViewStates.Visible;
				RecordingTimerLabel.Visibility = ViewStates.Visible;
				CaptureInstructionsLabel.Visibility = ViewStates.Gone;
			} else {
				ToggleSidebarButton.Visibility = ViewStates.Visible;
				ToggleCameraButton.Visibility = ViewStates.Visible;
				UpdateMaskButtonVisibility(ViewStates.Visible);
				RecordingProgressBar.Visibility = ViewStates.Gone;
				RecordingTimerLabel.Visibility = ViewStates.Gone;
				// showCaptureInstructions only matters when recording stops. When it is false, the
				// label stays Gone from the recording branch.
				if (showCaptureInstructions) {
					CaptureInstructionsLabel.Visibility = ViewStates.Visible;
				}
			}
		}

		void IMainViewController.ShowCalibrationView ()
		{
			StartInternalActivity (typeof(CalibrationActivity));
		}

		void IMainViewController.ShowEasterEggView()
		{
            // This is the only screen opened with plain StartActivity; every other child screen
            // goes through the inherited StartInternalActivity helpers.
            StartActivity(typeof(AppInfoActivity));
		}

        void IMainViewController.ShowMasksView ()
        {
            StartInternalActivity(typeof(MasksActivity));
        }

		void IMainViewController.ShowSidebar()
		{
			DrawerLayout.OpenDrawer((int)GravityFlags.Left);
		}

		void IMainViewController.HideSidebar()
		{
			// Closing is requested only when the left drawer reports open, so a hide while it is
			// closed does nothing.
			if(((IMainViewController)this).IsSidebarOpen())
			{
				DrawerLayout.CloseDrawer((int)GravityFlags.Left);
			}
		}

		bool IMainViewController.IsSidebarOpen()
		{
			return DrawerLayout.IsDrawerOpen ((int)GravityFlags.Left);
		}

		void IMainViewController.ShowFlashEffect(float animationDuration, Action completeAction)
        {
            // The content root is set to black so the black shows through as the live image fades
            // out, giving the flash look. The background is not restored afterwards.
            FindViewById(Android.Resource.Id.Content).SetBackgroundColor(Color.Black);
            _LiveImageView.Alpha = 1f;

            var animation = new AlphaAnimation(1.0f, 0.0f);
            // Seconds become milliseconds here; for example, 0.25 gives 250 ms.
            animation.Duration = (long) (animationDuration*1000);
            // The listener's end callback sets Alpha back to 1 and then runs completeAction, which
            // the manager supplies.
            animation.SetAnimationListener(new FlashEffectAnimationListener(() => {
                _LiveImageView.Alpha = 1f;
                completeAction.Invoke();
            }));
            _LiveImageView.StartAnimation(animation);
        }

        void IMainViewController.ShowAnimatedCheerView(string title, string trigger, float displayDuration, float fadeOutDuration)
        {
            AnimatedCheerTitleLabel.Text = title;
            AnimatedCheerTextLabel.Text = trigger;

            AnimatedCheerOverlay.Visibility = ViewStates.Visible;
            AnimatedCheerTitleLabel.Visibility = ViewStates.Visible;
            AnimatedCheerTextLabel.Visibility = ViewStates.Visible;

			AnimatedCheerOverlay.Alpha = 1f;
			AnimatedCheerTitleLabel.Alpha = 1f;
			AnimatedCheerTextLabel.Alpha = 1f;

            // A drawable alpha of 180 out of 255 tints the overlay. The overlay view itself then
            // starts at alpha 0.7 and fades to 0 after displayDuration. For example, a display of
            // 2 s and a fade of 0.5 s wait 2000 ms, then fade over 500 ms. The two labels are not
            // faded here.
            var overlayDrawable = new ColorDrawable(Color.Black);
            overlayDrawable.Alpha = 180;
            AnimateCheerOverLayAlpha(0.7f, 0f, (long) (fadeOutDuration*1000), (long) (displayDuration*1000), overlayDrawable);
        }

        void IMainViewController.HideAnimationCheerView()
        {
            AnimatedCheerOverlay.Visibility = ViewStates.Gone;
            AnimatedCheerTitleLabel.Visibility = ViewStates.Gone;
            AnimatedCheerTextLabel.Visibility = ViewStates.Gone;

            // ClearAnimation stops any view animation still pending on the three views after they
            // are hidden.
            AnimatedCheerOverlay.ClearAnimation();
            AnimatedCheerTitleLabel.ClearAnimation();
            AnimatedCheerTextLabel.ClearAnimation();
        }
        #endregion

        #region ISidebarViewController implementation
        void ISidebarViewController.SetButtonVisibility (int buttonIndex, bool visible)
        {

        }

        void ISidebarViewController.SetButtonText (int buttonIndex, string text)
        {

        }

        void ISidebarViewController.ShowTeamsView ()
        {
			// Started for result, so the TeamsRequestCode case can move on to calibration.
			StartInternalActivityForResult (typeof(TeamsActivity), TeamsRequestCode);
        }

        void ISidebarViewController.ShowCalibrationView ()
        {
            StartInternalActivity (typeof(CalibrationActivity));
        }

        void ISidebarViewController.ShowGalleryView (bool showPublicGallery)
        {
            Intent intent = new Intent(this, typeof(GalleryActivity));
            // The boolean extra tells GalleryActivity whether to show the public gallery.
            intent.PutExtra(GalleryActivity.ShowPublicGalleryKey, showPublicGallery);
            StartInternalActivity(intent);
        }

        void ISidebarViewController.ShowAboutView()
        {
            StartInternalActivity(typeof(AboutActivity));
        }

        void ISidebarViewController.Hide ()
        {
            ((IMainViewController) this).HideSidebar ();
        }

		void ISidebarViewController.ShowMostDieHardSchoolView()
		{
			StartInternalActivity (typeof(MostDieHardSchoolActivity));
		}

        void ISidebarViewController.ShowSettingsView()
        {
            StartInternalActivity(typeof(SettingsActivity));
        }

        #endregion

        #region inner classes
        // A single object serves as both listeners. A long press starts recording, and the
        // following touch Up stops it, or Cancel cancels it. The button is held weakly, and its
        // Handle is checked, so a destroyed or disposed button is never touched.
        class CaptureVideoButtonTapListener : Java.Lang.Object, View.IOnLongClickListener, View.IOnTouchListener
        {
            private readonly WeakReference<ImageButton> _CaptureButton;
            /// <summary>
            /// This flag is set only by OnLongClick, so touches before the long press fires are
            /// ignored.
            /// </summary>
            private bool _IsRecording;
            public CaptureVideoButtonTapListener (ImageButton captureButton)
            {
                _CaptureButton = new WeakReference<ImageButton> (captureButton);
            }

            #region IOnLongClickListener implementation

            public bool OnLongClick (View v)
            {
                Log.ForContext("TAG", TAG).Debug("Long press capture button. Starting recording");

                ImageButton captureButton;
                if (_CaptureButton.TryGetTarget(out captureButton) && captureButton.Handle != IntPtr.Zero)
                {
                    captureButton.SetImageResource(Resource.Drawable.shutter_press_rec);
                }

                _IsRecording = true;
                ApplicationManager.Instance.MainViewManager.OnCaptureButtonLongPressDown();
                // Returning true consumes the long press, so no ordinary click follows it.
                return true;
            }

            #endregion

            #region IOnTouchListener implementation

            /// <summary>
            /// For example, Down is ignored and returns false, the button's own handling then fires
            /// OnLongClick, and a later Up restores the idle image and calls
            /// OnCaptureButtonLongPressUp. Returning false every time keeps the button's normal
            /// touch handling working, which the long press depends on.
            /// </summary>
            public bool OnTouch (View v, MotionEvent e)
            {
                if (_IsRecording)
                {
                    if (e.Action == MotionEventActions.Up)
                    {
                        Log.ForContext("TAG", TAG).Debug("Long press capture button. Stopping recording");

                        ImageButton captureButton;
                        if (_CaptureButton.TryGetTarget(out captureButton) && captureButton.Handle != IntPtr.Zero)
                        {
                            captureButton.SetImageResource(Resource.Drawable.shutter_idle);
                        }

                        _IsRecording = false;

                        ApplicationManager.Instance.MainViewManager.OnCaptureButtonLongPressUp();
                    }
                    else if (e.Action == MotionEventActions.Cancel)
                    {
                        Log.ForContext("TAG", TAG).Debug("Long press capture button. Canceling recording");

                        ImageButton captureButton;
                        if (_CaptureButton.TryGetTarget(out captureButton) && captureButton.Handle != IntPtr.Zero)
                        {
                            captureButton.SetImageResource(Resource.Drawable.shutter_idle);
                        }

                        _IsRecording = false;

                        ApplicationManager.Instance.MainViewManager.OnCaptureButtonLongPressCancel();
                    }
                }
                return false;
            }

            #endregion
        }

        // Each swipe direction is forwarded to the matching MainViewManager call. Returning true
        // reports the swipe as handled.
        class LiveImageViewSwipeTouchListener : OnSwipeTouchListener
        {

            public override bool OnSwipeLeft()
            {
                ApplicationManager.Instance.MainViewManager.OnSwipeLeft();
                return true;
            }

            public override bool OnSwipeRight()
            {
                ApplicationManager.Instance.MainViewManager.OnSwipeRight();
                return true;
            }

            public override bool OnSwipeTop()
            {

                ApplicationManager.Instance.MainViewManager.OnSwipeTop();
                return true;
            }

            public override bool OnSwipeBottom()
            {
                ApplicationManager.Instance.MainViewManager.OnSwipeBottom();
                return true;
            }

            public override void OnShowEasterEgg()
            {
                ApplicationManager.Instance.MainViewManager.OnShowEasterEgg();
            }
        }

        // Only the end of the animation matters. A null action is skipped, so the listener can be
        // built without one.
        class FlashEffectAnimationListener : Java.Lang.Object, Animation.IAnimationListener
        {
            private readonly Action _CompleteAction;

            public FlashEffectAnimationListener(Action completeAction)
            {
                _CompleteAction = completeAction;
            }

            #region IAnimationListener Implementation

            public void OnAnimationEnd(Animation animation)
            {
                if (_CompleteAction != null)
                {
                    _CompleteAction();
                }
            }

            public void OnAnimationRepeat(Animation animation)
            {
            }

            public void OnAnimationStart(Animation animation)
            {

            }

            #endregion
        }

		// Each menu string serves both as the button text and as the key into SidebarItems, which
		// gives the int sent to SidebarViewManager on a tap. The list is the caller's own
		// instance, so AddItem changes that same list.
		class SidebarListAdapter : BaseAdapter<string>
		{
			private List<string> _MenuItems;
			private LayoutInflater _Inflater;
			private Context _Context;

		    public SidebarListAdapter(Context context, List<string> menuItems)
			{
                _MenuItems = menuItems;
				_Context = context;
				// "layout_inflater" is the system service name for the LayoutInflater.
				_Inflater = (LayoutInflater)_Context.GetSystemService("layout_inflater");
			}

			public void AddItem(string item)
			{
				_MenuItems.Add(item);
                // Notifying the data change makes the ListView requery Count and rebuild its rows.
                NotifyDataSetChanged();
			}

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
			{
                ViewHolder viewHolder = null;
                // New rows are inflated and their button is cached in a ViewHolder stored on the
                // row's Tag. Recycled rows reuse that holder instead of looking the button up
                // again.
                if (convertView == null) {
                    convertView = _Inflater.Inflate (Resource.Layout.sidebar_button_item, null);
                    viewHolder = new ViewHolder ();
					viewHolder.sidebarButton = (CustomFontButtonView)convertView.FindViewById (Resource.Id.sidebarButton);
                    convertView.Tag = viewHolder;
                } else {
                    viewHolder = convertView.Tag as ViewHolder;
                }

				string menuItem = _MenuItems[position];
				viewHolder.sidebarButton.Text = menuItem;
				viewHolder.sidebarButton.Tag = DrabetixNCAAFSharedConstants.Constants.SidebarItems[menuItem];

				// Recycled rows already carry this handler, so it is removed before being added.
				// Otherwise one tap would fire once for each reuse.
				if(viewHolder.sidebarButton.HasOnClickListeners)
				{
					viewHolder.sidebarButton.Click -= OnSidebarButtonClick;
				}
				viewHolder.sidebarButton.Click += OnSidebarButtonClick;

				return convertView;
			}

			private void OnSidebarButtonClick(object sender, EventArgs args)
			{
				CustomFontButtonView button = sender as CustomFontButtonView;
				// The tag set in GetView is read back as an int index for the manager.
				ApplicationManager.Instance.SidebarViewManager.OnSidebarButtonTapped((int)button.Tag);
			}

			#region implemented abstract members of BaseAdapter

			public override int Count
			{
				get
				{
					return _MenuItems.Count;
				}
			}

			public override string this [int index]
			{
				get
				{
					return _MenuItems[index];
				}
			}

			#endregion

            /// <summary>
            /// Deriving from Java.Lang.Object lets the holder be stored in View.Tag.
            /// </summary>
            class ViewHolder : Java.Lang.Object
            {
                public CustomFontButtonView sidebarButton;
            }
		}

		#endregion

		#region private UI interaction methods

		// The label fades from full to transparent after offset milliseconds and is then set to
		// Gone, so it no longer takes input or layout space.
		void AnimateCheerLabel(TextView label, long duration, long offset)
		{
			var anim = new AlphaAnimation(1.0f, 0.0f);
			anim.Duration = duration;
			anim.StartOffset = offset;
			anim.AnimationEnd += delegate(object sender, Animation.AnimationEndEventArgs e) {
				label.Visibility = ViewStates.Gone;
			};
			label.StartAnimation(anim);
		}

        // The overlay background is swapped to the given drawable and the alpha set, then a
        // hardware-layered property animation waits offset ms and fades over duration ms. When it
        // ends, the background is reset to transparent.
        void AnimateCheerOverLayAlpha(float fromAlpha, float toAlpha, long duration, long offset, Android.Graphics.Drawables.Drawable background)
        {
            AnimatedCheerOverlay.Background = background;
            AnimatedCheerOverlay.Alpha = fromAlpha;

            Java.Lang.Runnable resetOverlayBackground = new Java.Lang.Runnable(() =>
                {
                    AnimatedCheerOverlay.Background = new ColorDrawable(Color.Transparent);
                });

            AnimatedCheerOverlay.Animate().Alpha(toAlpha).WithLayer().SetStartDelay(offset).SetDuration(duration).WithEndAction(resetOverlayBackground).Start();
        }

        void UpdateMaskButtonVisibility(ViewStates state)
        {
            // Both recording and countdown toggle the masks button through this method, so the
            // Faces flavor never shows it again after InitializeUI sets it Gone.
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor != AppFlavor.Faces)
            {
                //don't do anything for Faces flavor. We only need it to provide the layout.
                MasksButton.Visibility = state;
            }
        }

        void LoadAppSpecificTutorialView()
        {
            SwipeOverlayView.Visibility = ViewStates.Visible;

            // Only the Faces flavor gets a click handler on the overlay. The generic tutorial has
            // none, so it closes only when the manager calls HideSwipeTutorial.
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.Faces)
            {
                RelativeLayout faces = FindViewById<RelativeLayout>(Resource.Id.swipeTutorialFacesContainer);
                faces.Visibility = ViewStates.Visible;

                // The handler is taken off first, so showing the tutorial again adds no second one.
                SwipeOverlayView.Click -= OnSwipeOverlayClicked;
                SwipeOverlayView.Click += OnSwipeOverlayClicked;
            }
            else
            {
                RelativeLayout generic = FindViewById<RelativeLayout>(Resource.Id.swipeTutorialContainer);
                generic.Visibility = ViewStates.Visible;
            }
        }

        void InitGestureListeners ()
        {
            // One listener instance is set as both the long-click and the touch listener so both
            // callbacks share its recording flag.
            var captureVideoButtonTapListener = new CaptureVideoButtonTapListener(CaptureButton);
            CaptureButton.SetOnLongClickListener (captureVideoButtonTapListener);
            CaptureButton.SetOnTouchListener (captureVideoButtonTapListener);

            SidebarCloseButton.Click += delegate
            {
                ApplicationManager.Instance.SidebarViewManager.OnCloseButtonTapped();
            };

            _LiveImageView.Clickable = true;
            // The swipe listener is attached to the inherited _LiveImageView, which is made
            // clickable first.
            _LiveImageView.SetOnTouchListener(new LiveImageViewSwipeTouchListener());
        }

		void InitializeUI()
		{
            // The runtime environment name is written into the watermark, and the watermark is
            // then hidden.
            FindViewById<TextView>(Resource.Id.watermarkTextView).Text = DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment.ToString();
            FindViewById<TextView>(Resource.Id.watermarkTextView).Visibility = ViewStates.Gone;

			CaptureButton = FindViewById<ImageButton>(Resource.Id.captureButton);
			DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
			InterfaceContainer = FindViewById<View>(Resource.Id.interfaceContainer);
			MasksButton = FindViewById<View>(Resource.Id.masksButton);
			ToggleCameraButton = FindViewById<View>(Resource.Id.toggleCameraButton);
			RecordingProgressBar = FindViewById<ProgressBar> (Resource.Id.recordingProgressBar);
			RecordingTimerLabel = FindViewById<TextView> (Resource.Id.recordingTimerLabel);
			CaptureInstructionsLabel = FindViewById<TextView>(Resource.Id.captureInstructionsLabel);
			ToggleSidebarButton = FindViewById<View>(Resource.Id.toggleSideBarButton);
			SidebarListView = FindViewById<ListView>(Resource.Id.sidebar);
			SidebarCloseButton = FindViewById<ImageButton>(Resource.Id.sidebarCloseButton);
			CountdownView = FindViewById(Resource.Id.countdownView);
			CountdownCountTextView = FindViewById<TextView>(Resource.Id.countdownCountTextView);
            SwipeOverlayView = FindViewById(Resource.Id.swipeOverlay);
	        SwipeOverlayView.Visibility = ViewStates.Gone;
			AnimatedCheerOverlay = FindViewById<RelativeLayout>(Resource.Id.animated_cheer_overlay);
			AnimatedCheerTitleLabel = FindViewById<TextView>(Resource.Id.animated_cheer_title_label);
			AnimatedCheerTextLabel = FindViewById<TextView>(Resource.Id.animated_cheer_text_label);

			// A 5 px shadow with no offset keeps the instruction text readable over the camera
			// image.
			CaptureInstructionsLabel.SetShadowLayer (5f, 0f, 0f, new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.TextShadowColor)));

            // Position masks button above / below capture button
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor != AppFlavor.Faces)
            {
                //don't do anything for Faces flavor. We only need it to provide the layout.
                var masksButtonParams = MasksButton.LayoutParameters as RelativeLayout.LayoutParams;
                var captureButtonParams = CaptureButton.LayoutParameters as RelativeLayout.LayoutParams;
                // This reads the drawable from the layout, since shutter_idle is only set further
                // down. The value is pixel height divided by density. For example, 300 px at
                // density 3.0 gives 100; half is 50, so a capture bottom margin of 40 gives a
                // masks bottom margin of 90.
                var shutterHeightDp = (CaptureButton.Drawable as BitmapDrawable).Bitmap.Height / Resources.DisplayMetrics.Density;
                masksButtonParams.BottomMargin = (int) (captureButtonParams.BottomMargin + shutterHeightDp/2.0f);
                MasksButton.LayoutParameters = masksButtonParams;
            } 
            else
            {
                MasksButton.Visibility = ViewStates.Gone;
            }

            CaptureButton.SetImageResource(Resource.Drawable.shutter_idle);
            // Detached in OnDestroy.
            DrawerLayout.DrawerStateChanged += OnDrawerStateChanged;

			// The adapter takes the manager's menu list, and row taps go back to
			// SidebarViewManager.
			SidebarListView.Adapter = new SidebarListAdapter(this, ApplicationManager.Instance.SidebarViewManager.GetSidebarMenuItems());
		}

		void OnDrawerStateChanged (object sender, DrawerLayout.DrawerStateChangedEventArgs e)
		{
            // Each view's Handle is checked because a view whose Java peer is already gone must
            // not be touched. Interface and toggle are made Visible first so their fades can be
            // seen.
            if (InterfaceContainer != null && ToggleSidebarButton != null && InterfaceContainer.Handle != IntPtr.Zero &&
                ToggleSidebarButton.Handle != IntPtr.Zero)
            {
                InterfaceContainer.Visibility = ViewStates.Visible;
                ToggleSidebarButton.Visibility = ViewStates.Visible;

                ObjectAnimator interfaceOpacityAnimation = null;
                ObjectAnimator toggleSideBarOpacityAnimation = null;
                ObjectAnimator sidebarCloseButtonOpacityAnimation = null;
                var animatorSet = new AnimatorSet();

                bool isOpened = ((IMainViewController) this).IsSidebarOpen();
                // Dragging is animated only from closed: the interface and toggle fade out and the
                // close button fades in. Dragging an open drawer leaves all three animators null,
                // so nothing starts.
                if (e.NewState == DrawerLayout.StateDragging && !isOpened)
                {
                    interfaceOpacityAnimation = ObjectAnimator.OfFloat(InterfaceContainer, "alpha",
                        InterfaceContainer.Alpha, 0f);
                    toggleSideBarOpacityAnimation = ObjectAnimator.OfFloat(ToggleSidebarButton, "alpha",
                        ToggleSidebarButton.Alpha, 0f);
                    sidebarCloseButtonOpacityAnimation = ObjectAnimator.OfFloat(SidebarCloseButton, "alpha",
                        SidebarCloseButton.Alpha, 1f);

                    animatorSet.AnimationEnd += delegate
                    {
                        InterfaceContainer.Visibility = ViewStates.Invisible;
                        ToggleSidebarButton.Visibility = ViewStates.Invisible;

                        SidebarCloseButton.Visibility = ViewStates.Visible;
                    };
                }
                else if (e.NewState == DrawerLayout.StateSettling)
                {
                    interfaceOpacityAnimation = ObjectAnimator.OfFloat(InterfaceContainer, "alpha",
                        InterfaceContainer.Alpha, !isOpened ? 0f : 1f);
                    toggleSideBarOpacityAnimation = ObjectAnimator.OfFloat(ToggleSidebarButton, "alpha",
                        ToggleSidebarButton.Alpha, !isOpened ? 0f : 1f);
                    sidebarCloseButtonOpacityAnimation = ObjectAnimator.OfFloat(SidebarCloseButton, "alpha",
                        SidebarCloseButton.Alpha, !isOpened ? 1f : 0f);

                    animatorSet.AnimationEnd += delegate
                    {
                        InterfaceContainer.Visibility = (!isOpened ? ViewStates.Invisible : ViewStates.Visible);
                        if (ToggleSidebarButton.Handle != IntPtr.Zero)
                        {
                            ToggleSidebarButton.Visibility = (!isOpened ? ViewStates.Invisible : ViewStates.Visible);
                        } 
                        if (SidebarCloseButton.Handle != IntPtr.Zero)
                        {
                            SidebarCloseButton.Visibility = (!isOpened ? ViewStates.Visible : ViewStates.Invisible);
                        }
                    };
                }
                else if (e.NewState == DrawerLayout.StateIdle)
                {
                    // Drag operation was canceled, return to original opacities
                    interfaceOpacityAnimation = ObjectAnimator.OfFloat(InterfaceContainer, "alpha",
                        InterfaceContainer.Alpha, isOpened ? 0f : 1f);
                    toggleSideBarOpacityAnimation = ObjectAnimator.OfFloat(ToggleSidebarButton, "alpha",
                        ToggleSidebarButton.Alpha, isOpened ? 0f : 1f);
                    sidebarCloseButtonOpacityAnimation = ObjectAnimator.OfFloat(SidebarCloseButton, "alpha",
                        SidebarCloseButton.Alpha, isOpened ? 1f : 0f);

                    animatorSet.AnimationEnd += delegate
                    {
                        InterfaceContainer.Visibility = (isOpened ? ViewStates.Invisible : ViewStates.Visible);
                        ToggleSidebarButton.Visibility = (isOpened ? ViewStates.Invisible : ViewStates.Visible);

                        SidebarCloseButton.Visibility = (isOpened ? ViewStates.Visible : ViewStates.Invisible);
                    };
                }

                // Animations run only when a state branch created all three.
                if (interfaceOpacityAnimation != null && toggleSideBarOpacityAnimation != null &&
                    sidebarCloseButtonOpacityAnimation != null)
                {
                    animatorSet.PlayTogether(interfaceOpacityAnimation, toggleSideBarOpacityAnimation,
                        sidebarCloseButtonOpacityAnimation);
                    animatorSet.Start();
                }
            }
		}

        void OnAppStoreNotFound(object sender, EventArgs e)
        {
            // A missing store is only logged; the screen carries on.
            Log.ForContext("TAG", TAG).Error("Cannot find appstore");
        }

        void OnSwipeOverlayClicked(object sender, EventArgs e)
        {
            ApplicationManager.Instance.MainViewManager.OnTutorialOverlayClicked();
        }
        #endregion

        #region helper methods

        void StartSplashActivity()
        {
            // The splash result is handled in the SplashRequestCode case, which opens either
            // calibration or the teams picker.
            StartInternalActivityForResult (typeof (SplashActivity), SplashRequestCode);
        }

        void InitProductManager ()
		{
			var productManager = ApplicationManager.Instance.ProductManager as ProductManagerAndroid;

			// The activity is passed in so the billing service connection can bind to it.
			productManager.InitializeInAppBillingServiceConnection (this);
		}

        private void ShareToMessenger()
        {
            // create file name that persists
            string externalCacheFilename = GetExternalCacheFilename();
            Log.ForContext("TAG", TAG).Debug("External cache filename is " + externalCacheFilename);
            // File.Copy without overwrite throws if the target exists, so any earlier file with
            // the same name is removed first.
            if (File.Exists(externalCacheFilename))
            {
                Log.ForContext("TAG", TAG).Debug("External cache file exists. Deleting");
                File.Delete(externalCacheFilename);
            }

            // copy processed media into file
            RecordingManager recordingManager = ApplicationManager.Instance.RecordingManager;
            string recordPath = recordingManager.GetRecordPath();
            // When no recording exists at the record path, nothing is shared and nothing is
            // logged.
            if (File.Exists(recordPath))
            {
                // Each nested try logs its own stage: copying, building the file Uri, and building
                // and sending the share.
                try
                {
                    Log.ForContext("TAG", TAG).Debug("Copying captured media to temp external cache");
                    File.Copy(recordPath, externalCacheFilename);
                    Log.ForContext("TAG", TAG).Debug("Copying captured media successful");

                    try
                    {
                        Android.Net.Uri captureMediaUri = Android.Net.Uri.FromFile(new Java.IO.File(externalCacheFilename));
                        try
                        {
                            bool isVideo = (recordingManager.RecordingMode == RecordingMode.Video);
                            
                            // A null CurrentTeam throws here and ends up in the catch that logs
                            // the failed Messenger share.
                            string teamId = ApplicationManager.Instance.ContentManager.CurrentTeam.id;
                            MessengerContextMetadata metadata = MessengerContextMetadata.MetadataWithTeamId(teamId);

                            string mimeType = isVideo ? VideoMimeType : ImageMimeType;

                            ShareToMessengerParams shareMessengerParams
                                = ShareToMessengerParams.NewBuilder(captureMediaUri, mimeType)
                                    .SetMetaData(metadata.ToString())
                                    .Build();

                            // When Messenger opened this app to pick content, the media is
                            // returned to Messenger directly. Otherwise a new share is started
                            // under ShareToMessengerRequestCode.
                            if (_MessengerShareContext.Picking)
                            {
                                MessengerUtils.FinishShareToMessenger(this, shareMessengerParams);
                            }
                            else
                            {
                                MessengerUtils.ShareToMessenger(this, ShareToMessengerRequestCode, shareMessengerParams);
                            }

                            // Flurry Analytics
                            #region Flurry Analytics SharingMessenger Event
                            string evtName = "Share-Messenger";
                            // Flurry and the Facebook logger get the same event name, and Facebook
                            // also gets the team id.
                            var parameters = new Dictionary<string, string>()
                            {
                                { "Type", isVideo ? "Video" : "Photo" }
                            };
                            AnalyticsApi.LogEvent(evtName, parameters);
                            #endregion

                            // Facebook Analytics
                            #region Facebook Analytics
                            Bundle facebookEventParameters = new Bundle();
                            facebookEventParameters.PutString("Type", isVideo ? "Video" : "Photo");
                            facebookEventParameters.PutString("TeamId", teamId);
                            _FacebookEventsLogger.LogEvent(evtName, facebookEventParameters);

                            #endregion
                        }
                        catch (Exception e)
                        {
                            Log.ForContext("TAG", TAG).Error(e, "Failed starting Messenger Share activity"); 
                        }
                    }
                    catch(Exception e)
                    {
                        Log.ForContext("TAG", TAG).Error(e, "Failed creating Uri for tempFile");
                    }
                }
                catch(Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "Error copying captured media to temp file");
                }
            }
        }

        private string GetExternalCacheFilename()
        {
            // The format gives 17 digits, down to milliseconds, so two files are told apart only
            // if made in different milliseconds.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            Java.IO.File externalCacheDir = ExternalCacheDir;
            // ExternalCacheDir is null when external storage is unavailable, so the internal cache
            // is used instead.
            if (externalCacheDir == null)
            {
                externalCacheDir = Android.App.Application.Context.CacheDir;
            }

            string path;
            // The extension follows the recording mode, VID_ ... .mp4 for video and IMG_ ... .jpg
            // for photos, matching the MIME types chosen in ShareToMessenger.
            if (ApplicationManager.Instance.RecordingManager.RecordingMode == RecordingMode.Video)
            {
                path = System.IO.Path.Combine(externalCacheDir.AbsolutePath, "VID_" + timestamp + ".mp4");
            }
            else
            {
                path = System.IO.Path.Combine(externalCacheDir.AbsolutePath, "IMG_" + timestamp + ".jpg");
            }
            return path;
        }

        #endregion

        #region UI contained fields
		// All of these are assigned in InitializeUI and are null before it runs.
		ImageButton CaptureButton { get; set; }
		DrawerLayout DrawerLayout { get; set; }
		View InterfaceContainer { get; set; }
		View MasksButton { get; set; }
		View ToggleCameraButton { get; set; }
		ProgressBar RecordingProgressBar { get; set; }
		TextView RecordingTimerLabel { get; set; }
		TextView CaptureInstructionsLabel { get; set; }
		View ToggleSidebarButton { get; set; }
		View CountdownView { get; set; }
		TextView CountdownCountTextView { get; set; }
        View SwipeOverlayView { get; set; }
		ListView SidebarListView { get; set; }
		ImageButton SidebarCloseButton { get; set; }
        View AnimatedCheerOverlay { get; set; }
		TextView AnimatedCheerTitleLabel { get; set; }
		TextView AnimatedCheerTextLabel { get; set; }
        #endregion

        #region private vars
        // These MIME types match the .jpg and .mp4 names from GetExternalCacheFilename.
        static readonly string ImageMimeType = "image/jpeg";
        static readonly string VideoMimeType = "video/mp4";
		// Attached as the "TAG" property on every log entry from this activity and its nested
		// listener.
		static readonly string TAG = "MainActivity";

        // Created in OnCreate and used to log Messenger share events.
        private AppEventsLogger _FacebookEventsLogger;

        // Rebuilt from the intent in OnCreate and OnNewIntent. ShareToMessenger reads its Picking
        // flag.
        private MessengerShareContext _MessengerShareContext;
		#endregion
	}
}
