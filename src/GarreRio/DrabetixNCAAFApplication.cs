/*
 * The Android Application class starts the app. It registers HockeyApp crash reporting in its
 * constructor, starts ApplicationManagerAndroid and listens to activity lifecycle events. A static
 * flag records whether the UI went to the background, and it is cleared on the next activity
 * resume. That flag is how a resumed SplashActivity is told apart: a splash resume right after
 * backgrounding is not a cold start.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.Content;
using SelreBex.MiscUtilsXamarin;
using HockeyApp;
using SelreBex.DrabetixNCAAFShared;
using AuditApp.Android;
using SelreBex.SerilogMobileXamarin;
using SelreBex.CachedHttpDownloaderXamarin;

namespace SelreBex.GarreRio {
    [global::Android.App.ApplicationAttribute]
    public class DrabetixNCAAFApplication : Application, Application.IActivityLifecycleCallbacks {

        /// <summary>
        /// The Android runtime uses this handle-based constructor. It sets Instance and registers
        /// crash reporting before OnCreate starts anything else.
        /// </summary>
        public DrabetixNCAAFApplication (IntPtr handle, JniHandleOwnership transfer) :base(handle, transfer) {
            Instance = this;
            CrashManager.Register (this, DrabetixNCAAFSharedConstants.Constants.HockeyAppKey, new CrashManagerListener());
        }

        public static DrabetixNCAAFApplication Instance { get; private set; }

		public override void OnCreate()
        {
            base.OnCreate ();
			// Start-up of the platform manager happens before activity callbacks are registered.
			// The rating prompt is set to need three uses.
			ApplicationManagerAndroid.Instance.Init ();

			RegisterActivityLifecycleCallbacks (this);

            AndroidPlaystoreAudit.Instance.UsesUntilPrompt = 3;
        }

        /// <summary>
        /// On low memory, both the network image cache and FacePaintManager's texture cache are
        /// emptied.
        /// </summary>
        public override void OnLowMemory () {
          NetworkImageView.ClearCache();
          ApplicationManagerAndroid.Instance.FacePaintManager.purgeTextureCache ();
        }

        public override void OnTrimMemory(Android.Content.TrimMemory level)
        {
            // UiHidden means the app's whole UI has left the screen. The flag stays set until the
            // next activity resume.
            if (level == Android.Content.TrimMemory.UiHidden)
            {
                _AppEnterBackground = true;
            }
        }

        public class CrashManagerListener : HockeyApp.CrashManagerListener{
            public CrashManagerListener() {
            }

            public override string Description {
                get {
                    // This Description goes with each crash report. It is filled with the newest
                    // log file content from the shared logs directory.
                    return LoggerUtils.LatestLogContent(DrabetixNCAAFSharedConstants.Constants.LogsDirectory, DrabetixNCAAFSharedConstants.Constants.LogFilenameFormat);
                }
            }

            public override bool ShouldAutoUploadCrashes() {
                return true;
            }
        }

        #region IActivityLifecycleCallbacks implementation

        public void OnActivityCreated (Android.App.Activity activity, Android.OS.Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed (Android.App.Activity activity)
        {
        }

        public void OnActivityPaused (Android.App.Activity activity)
        {
        }

        public void OnActivityResumed (Android.App.Activity activity)
        {
			// A SplashActivity resume marks the app as force-closed, unless the UI was hidden just
			// before. For example, a fresh launch showing the splash sets IsAppForceClosed, but
			// returning from the background does not.
			if (!_AppEnterBackground && activity is SplashActivity) {
				ApplicationManager.Instance.IsAppForceClosed = true;
			}

			// The flag is cleared on any resumed activity, so it only covers the first resume
			// after the UI was hidden.
			if(_AppEnterBackground) {
				_AppEnterBackground = false;
			}
        }

        public void OnActivitySaveInstanceState (Android.App.Activity activity, Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted (Android.App.Activity activity)
        {
        }

        public void OnActivityStopped (Android.App.Activity activity)
        {
        }

        #endregion

		static bool _AppEnterBackground = false;
    }
}
