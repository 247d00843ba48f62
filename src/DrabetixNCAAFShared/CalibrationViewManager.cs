/*
 * Binds the calibration screen to FacePaintManager. OnEnter attaches a view controller and
 * subscribes to the calibration start, finish and reset events, and OnExit unsubscribes from them.
 * Each event handler logs the event and switches to the UI thread before updating the controller,
 * checking it for null at that point. A successful scan marks the application as calibrated and
 * asks the screen to dismiss itself after a short delay.
 */
namespace SelreBex.DrabetixNCAAFShared
{
    using System.Collections.Generic;
    using Flurry.Analytics.Portable;
    using SelreBex.MiscUtilsXamarin;
    using Serilog;

    public class CalibrationViewManager
    {
        public CalibrationViewManager(ApplicationManager applicationManager)
        {
            _ApplicationManager = applicationManager;
        }
        
        public void OnEnter(ICalibrationViewController viewController)
        {
            _ViewController = viewController;
            _ViewController.ClearCalibrationProgress();

            _ApplicationManager.FacePaintManager.CalibrationStarted += OnCalibrationStarted;
            _ApplicationManager.FacePaintManager.CalibrationFinished += OnCalibrationSucceeded;
            _ApplicationManager.FacePaintManager.CalibrationReset += OnCalibrationFailed;

            _ApplicationManager.MainViewManager.ShouldShowAnimatedCheersView = true;
            
            _RefCounter++;
        }

        public void OnExit()
        {
            // Stops the counter from going below 0 when OnExit is called more often than OnEnter,
            // because the controller is already null once the counter reaches 0.
            if (_ViewController == null)
            {
                return;
            }
            
            _ApplicationManager.FacePaintManager.CalibrationStarted -= OnCalibrationStarted; 
            _ApplicationManager.FacePaintManager.CalibrationFinished -= OnCalibrationSucceeded;
            _ApplicationManager.FacePaintManager.CalibrationReset -= OnCalibrationFailed;

            // Enter and exit calls are counted. After two OnEnter calls each handler is subscribed
            // twice and the counter is 2. The first OnExit removes one subscription of each and
            // keeps the controller. The second removes the rest and reaches 0, and only then is
            // the controller released.
            _RefCounter--;  
            if (_RefCounter == 0)
            {
                _ViewController = null;
            }
        }

        public void OnCalibrateButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnCalibrateButtonClicked");
            _ApplicationManager.FacePaintManager.Calibrate();
        }

        public void OnToggleCameraButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnToggleCameraButtonClicked");
            AnalyticsApi.LogEvent("Calibrate-ToggleCamera");
            _ApplicationManager.CameraManager.ToggleCamera();
            // Called right after the camera switch, so frames buffered before the switch are
            // discarded.
            _ApplicationManager.FacePaintManager.DiscardInputFrameBufferFrames();
        }

        public void OnCloseButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnCloseButtonClicked");
            AnalyticsApi.LogEvent("Calibrate-Close");
            
            if (_ViewController != null)
            {
                _ViewController.Dismiss();
            }
        }
        
        void OnCalibrationStarted()
        {
            Log.ForContext("TAG", TAG).Information("OnCalibrationStarted");
            
            MiscUtils.RunOnUIThread(() =>
            {
                // Checked inside the callback because OnExit may clear the controller between the
                // event firing and the UI-thread run.
                if (_ViewController != null)
                {
                    _ViewController.ShowCalibartionStartedProgress();
                }   
            });
        }

        void OnCalibrationSucceeded()
        {
			Log.ForContext("TAG", TAG).Information("OnCalibrationSucceeded");
			AnalyticsApi.LogEvent("Calibrate-Scan", new Dictionary<string, string> { { "Success", "true" } });

            // Set before the UI update, whether or not a controller is still attached. A failed
            // scan leaves this flag unchanged.
            _ApplicationManager.IsCalibrated = true;
            
            MiscUtils.RunOnUIThread(() =>
            {
                if (_ViewController != null)
                {
                    _ViewController.ShowCalibrationFinishedProgressAndAutoDismissAfterDelay(AutoDimissTimeInSeconds);    
                }
            });
        }
        
        void OnCalibrationFailed()
        {
			Log.ForContext("TAG", TAG).Information("OnCalibrationFailed");
			AnalyticsApi.LogEvent("Calibrate-Scan", new Dictionary<string, string> { { "Success", "false" } });
            
            MiscUtils.RunOnUIThread(() =>
            {
                if (_ViewController != null)
                {
                    _ViewController.ShowCalibrationFailedMessage(MiscUtils.Localized("SCAN FAILED. PLEASE TRY AGAIN", "scan_failed_message"));    
                }
            });
        }

        /// <summary>
        /// Seconds the controller waits before dismissing itself after a successful scan.
        /// </summary>
        static readonly double AutoDimissTimeInSeconds = 1.5;
        static readonly string TAG = "CalibrationViewManager";

        readonly ApplicationManager _ApplicationManager;
        ICalibrationViewController _ViewController;
        int _RefCounter;
    }
}
