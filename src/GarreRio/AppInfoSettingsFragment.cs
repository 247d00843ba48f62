/*
 * Builds a settings and debug screen. The screen shows the current FPS flag and logging level, and
 * routes button taps to AppInfoSettingsCenterViewManager actions or to the AuthenticationManager.
 * The fragment registers itself with the settings manager when its view is created, and acts as
 * that manager's controller for wiping preferences. It also serves as the IAuthenticator passed to
 * Auth, so the sign-in UI and its result alerts go through it. Radio groups are set to the current
 * state before their click handlers are attached, so the initial check does not send a change.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using SelreBex.AuthenticationManagerXamarin;
using SelreBex.DrabetixNCAAFShared;
using Serilog.Events;

namespace SelreBex.GarreRio
{
    public class AppInfoSettingsFragment : Fragment, IAppInfoSettingsCenterViewController, IAuthenticator
    {
        public AppInfoSettingsFragment ()
        {
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registration happens before the UI is built, so the manager has its controller
            // before any button can be tapped.
            ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnEnter(this);

            var contentView = inflater.Inflate (Resource.Layout.AppInfoSettings, container, false);
            InitUI (contentView);

            return contentView;
        }

        void InitUI (View contentView)
        {
            var fpsRadioGroup = contentView.FindViewById<RadioGroup> (Resource.Id.fpsRadioGroup);
            // The group reflects the current static flag whenever the view is created.
            if (LiveActivity.ShowFps) {
                fpsRadioGroup.Check (Resource.Id.fpsEnabledButton);
            } else {
                fpsRadioGroup.Check (Resource.Id.fpsDisabledButton);
            }

            var fpsDisabledRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.fpsDisabledButton);
            fpsDisabledRadioButton.Click += FpsRadioButtonClick;

            var fpsEnabledRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.fpsEnabledButton);
            fpsEnabledRadioButton.Click += FpsRadioButtonClick;

            var logLevelRadioGroup = contentView.FindViewById<RadioGroup> (Resource.Id.loggingLevelRadioGroup);
            // A level with no case here, such as Fatal, leaves no button checked.
            switch (ApplicationManager.Instance.LoggingLevelSwitch.MinimumLevel) {
            case LogEventLevel.Verbose:
                logLevelRadioGroup.Check (Resource.Id.loggingLevelVerboseButton);
                break;
            case LogEventLevel.Debug:
                logLevelRadioGroup.Check (Resource.Id.loggingLevelDebugButton);
                break;
            case LogEventLevel.Information:
                logLevelRadioGroup.Check (Resource.Id.loggingLevelInfoButton);
                break;
            case LogEventLevel.Warning:
                logLevelRadioGroup.Check (Resource.Id.loggingLevelWarnButton);
                break;
            case LogEventLevel.Error:
                logLevelRadioGroup.Check (Resource.Id.loggingLevelErrorButton);
                break;
            }

            var logLevelVerboseRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.loggingLevelVerboseButton);
            logLevelVerboseRadioButton.Click += LogLevelRadioButtonClick;

            var loggingLevelDebugRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.loggingLevelDebugButton);
            loggingLevelDebugRadioButton.Click += LogLevelRadioButtonClick;

            var logLevelInfoRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.loggingLevelInfoButton);
            logLevelInfoRadioButton.Click += LogLevelRadioButtonClick;

            var logLevelWarningRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.loggingLevelWarnButton);
            logLevelWarningRadioButton.Click += LogLevelRadioButtonClick;

            var logLevelErrorRadioButton = contentView.FindViewById<RadioButton> (Resource.Id.loggingLevelErrorButton);
            logLevelErrorRadioButton.Click += LogLevelRadioButtonClick;

            var refreshManifestButton = contentView.FindViewById<Button> (Resource.Id.refreshManifestButton);
            // Each action button only forwards the tap; the work happens in the managers.
            refreshManifestButton.Click += (object sender, System.EventArgs e) => {
                ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnRefreshManifestButtonClicked ();
            };

            var deleteDownloadedDataButton = contentView.FindViewById<Button> (Resource.Id.deleteDownloadedDataButton);
            deleteDownloadedDataButton.Click += (object sender, System.EventArgs e) => {

                ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnDeleteAllDataButtonClicked ();

            };

            var wipeUserDefaultsButton = contentView.FindViewById<Button> (Resource.Id.wipeUserDefaultsButton);
            wipeUserDefaultsButton.Click += (object sender, System.EventArgs e) => {
                ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnWipeUserDefaultsButtonClicked ();
            };

            var simulateCrashButton = contentView.FindViewById<Button> (Resource.Id.simulateCrashButton);
            simulateCrashButton.Click += (object sender, System.EventArgs e) => {
                ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnSimulateCrashButtonClicked ();
            };

            var authenticateUserButton = contentView.FindViewById<Button> (Resource.Id.authenticateUserButton);
            authenticateUserButton.Click += (object sender, System.EventArgs e) => {
                // Passing this fragment as the handler makes the login Intent start from here, and
                // the success or failure alerts appear here.
                ApplicationManagerAndroid.Instance.AuthenticationManager.Auth (this);
            };

            var resetUserButton = contentView.FindViewById<Button> (Resource.Id.resetUserButton);
            resetUserButton.Click += (object sender, System.EventArgs e) => {
                // Only stored accounts are removed. The saved Facebook id and token expiration
                // stay.
                ApplicationManagerAndroid.Instance.AuthenticationManager.Reset ();
            };

            var expireTokenButton = contentView.FindViewById<Button> (Resource.Id.expireTokenButton);
            expireTokenButton.Click += (object sender, System.EventArgs e) => {
                // The next tap on Authenticate then finds the token expired and starts a fresh
                // login.
                ApplicationManagerAndroid.Instance.AuthenticationManager.ExpireToken ();
            };

            var quitAppButton = contentView.FindViewById<Button> (Resource.Id.quitAppButton);
            quitAppButton.Click += (object sender, System.EventArgs e) => {
                ApplicationManagerAndroid.Instance.AppInfoSettingsCenterViewManager.OnQuitAppButtonClicked ();
            };
        }

        /// <summary>
        /// Shared by both FPS buttons: the flag is on only when the sender is the "enabled" button.
        /// </summary>
        void FpsRadioButtonClick (object sender, System.EventArgs e)
        {
            var radioButton = sender as RadioButton;
            LiveActivity.ShowFps = radioButton.Id == Resource.Id.fpsEnabledButton;
        }

        void LogLevelRadioButtonClick (object sender, System.EventArgs e)
        {
            var radioButton = (RadioButton)sender;
            // Verbose is the default if the id matches none of the cases.
            LogEventLevel logLevel = LogEventLevel.Verbose;

            switch (radioButton.Id) {
            case Resource.Id.loggingLevelVerboseButton:
                logLevel = LogEventLevel.Verbose;
                break;
            case Resource.Id.loggingLevelDebugButton:
                logLevel = LogEventLevel.Debug;
                break;
            case Resource.Id.loggingLevelInfoButton:
                logLevel = LogEventLevel.Information;
                break;
            case Resource.Id.loggingLevelWarnButton:
                logLevel = LogEventLevel.Warning;
                break;
            case Resource.Id.loggingLevelErrorButton:
                logLevel = LogEventLevel.Error;
                break;
            }

            // The chosen level is passed on to the settings manager. This handler does not change
            // LoggingLevelSwitch itself.
            ApplicationManager.Instance.AppInfoSettingsCenterViewManager.OnLogLevelChanged (logLevel);
        }

        #region IAppInfoSettingsCenterViewController implementation

        void IAppInfoSettingsCenterViewController.WipeUserDefaults ()
        {
            // Removes every key in the default shared preferences; Commit writes the change
            // synchronously.
            PreferenceManager.GetDefaultSharedPreferences (Activity).Edit ().Clear ().Commit ();
        }

        void IAppInfoSettingsCenterViewController.Dismiss ()
        { }

        #endregion

        #region IAuthenticator implementation

        void IAuthenticator.ShowAuthUI (object ui)
        {
            // The "as" cast gives null if the UI object is not an Intent.
            StartActivity (ui as Intent);
        }

        /// <summary>
        /// No-op. AuthenticationManager calls this on every completion, before it reports the
        /// result.
        /// </summary>
        void IAuthenticator.Dismiss ()
        { }

        void IAuthenticator.OnAuthSucceeded ()
        {
            // An information-only alert whose OK button takes no further action.
            new AlertDialog.Builder (this.Activity).SetTitle ("Info").SetMessage ("Authentication Succeeded")
                .SetPositiveButton ("OK", (s, e) => {
                })
                .Show ();
        }

        void IAuthenticator.OnAuthFailed ()
        {
            new AlertDialog.Builder (this.Activity).SetTitle ("Error").SetMessage ("Authentication failed")
                .SetPositiveButton ("OK", (s, e) => {
                })
                .Show ();
        }

        #endregion
    }
}
