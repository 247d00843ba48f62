/*
 * Hosts the portrait calibration screen and leaves its logic to CalibrationViewManager. Button
 * clicks and Back go to the manager, and the manager calls back through ICalibrationViewController
 * to update the scan button, camera toggle and spinner. The visible spinner doubles as the busy
 * state and blocks Back during a scan. The screen is kept on from the start of a calibration until
 * it finishes, fails or is cleared.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using Java.Interop;
using Android.Content.PM;
using AndroidHUD;
using Serilog;
using System.Threading.Tasks;
using System.Threading;

namespace SelreBex.GarreRio
{
    [Activity(Label = "CalibrationActivity", Theme = "@style/AppTheme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CalibrationActivity : LiveActivity, ICalibrationViewController
    {
        ImageButton ToggleCameraButton;
        Button ScanButton;
        ProgressBar ActivityIndicator;
        private string TAG = "CalibrationActivity";
        
        public CalibrationActivity()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without an initialized ApplicationManager the screen closes at once and skips layout
            // and OnEnter, so the manager never sees this instance.
            if (!ApplicationManager.Instance.IsInitialized)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.calibration_view);

            DisplayImage = DisplayImageType.Source;

            ToggleCameraButton = FindViewById<ImageButton>(Resource.Id.toggleCameraButton);
            ScanButton = FindViewById<Button>(Resource.Id.scanButton);
            ActivityIndicator = FindViewById<ProgressBar>(Resource.Id.activityIndicator);

            // Called last because the manager may call straight back into the controller methods,
            // which use the views found above.
            ApplicationManagerAndroid.Instance.CalibrationViewManager.OnEnter(this);
        }

        public override void OnBackPressed()
        {
            // A visible spinner means a calibration is running, so Back is ignored.
            if (ActivityIndicator.Visibility == ViewStates.Visible) return;

            if (DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment == RuntimeEnvironment.FreeplayKiosk)
            {
                // IsCalibrated separates a recalibration, which may close normally, from the first
                // calibration.
                if (ApplicationManagerAndroid.Instance.IsCalibrated)
                {
                    ApplicationManagerAndroid.Instance.CalibrationViewManager.OnCloseButtonClicked();
                }
                else
                {
                    //if initial calibration flow, we don't want to go back and get away from the calibration screen
                    MoveTaskToBack(true);
                }
            }
            else
            {
                ApplicationManagerAndroid.Instance.CalibrationViewManager.OnCloseButtonClicked();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Hides any toast still on screen and tells the manager that the screen is gone.
            AndroidHUD.AndHUD.Shared.Dismiss();
            ApplicationManagerAndroid.Instance.CalibrationViewManager.OnExit();
        }

        /// <summary>
        /// Export publishes the method to Java under this name, so it can be invoked by name from
        /// Java, as layout onClick attributes do.
        /// </summary>
        [Export("OnCalibrateButtonClicked")]
        public void OnCalibrateButtonClicked(View v)
        {
            ApplicationManagerAndroid.Instance.CalibrationViewManager.OnCalibrateButtonClicked();
        }

        [Export("OnToggleCameraButtonClicked")]
        public void OnToggleCameraButtonClicked(View v)
        {
            ApplicationManagerAndroid.Instance.CalibrationViewManager.OnToggleCameraButtonClicked();
        }

        [Export("OnCloseButtonClicked")]
        public void OnCloseButtonClicked(View v)
        {
            ApplicationManagerAndroid.Instance.CalibrationViewManager.OnCloseButtonClicked();
        }

        void ICalibrationViewController.ClearCalibrationProgress()
        {
            // Restores the idle state: the screen may sleep, the scan button is enabled and white,
            // the camera toggle is shown and the spinner hidden.
            ReleaseScreenOn();
            ScanButton.Enabled = true;
            ScanButton.SetTextColor(new Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.white)));
            ToggleCameraButton.Visibility = ViewStates.Visible;
            ActivityIndicator.Visibility = ViewStates.Invisible;
        }

        void ICalibrationViewController.ShowCalibartionStartedProgress()
        {
            // The reverse of ClearCalibrationProgress: a faded, disabled button, a hidden toggle,
            // a visible spinner, and the screen kept on.
            KeepScreenOn();
            ScanButton.Enabled = false;
            ScanButton.SetTextColor(new Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.fadedText)));
            ToggleCameraButton.Visibility = ViewStates.Invisible;
            ActivityIndicator.Visibility = ViewStates.Visible;
        }

        void ICalibrationViewController.ShowCalibrationFinishedProgressAndAutoDismissAfterDelay(double seconds)
        {
            ReleaseScreenOn();
            
            // The wait runs on a pool thread so the UI stays responsive; the controls are left as
            // they are because the screen closes afterward.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Math.Max clamps a negative delay to zero because Thread.Sleep rejects
                    // negative spans; for example, -2 seconds becomes an immediate dismiss.
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, seconds)));
                    // Dismiss finishes the activity, so it is posted back to the UI thread.
                    MiscUtils.RunOnUIThread(() =>
                    {
                        ((ICalibrationViewController)this).Dismiss();
                    });
                }
                catch (Exception e)
                {
                    // Any exception from the wait or the posting is logged here rather than lost
                    // inside the background task.
                    Log.ForContext("TAG", TAG).Error(e, string.Empty);
                }
            });
        }

        void ICalibrationViewController.ShowCalibrationFailedMessage(string message)
        {
            ReleaseScreenOn();
            ScanButton.Enabled = true;
            ScanButton.SetTextColor(new Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.white)));
            ToggleCameraButton.Visibility = ViewStates.Visible;
            ActivityIndicator.Visibility = ViewStates.Invisible;

            // The same reset as ClearCalibrationProgress, plus a one-second toast with the failure
            // text.
            AndHUD.Shared.ShowToast(this, message, MaskType.Black, new TimeSpan(0, 0, 1));
        }

        void ICalibrationViewController.Dismiss()
        {
            FinishInternalActivity();
        }
    }
}
