/*
 * Keeps the shared camera running while the user moves between the app's own screens. The Internal
 * navigation methods, Back and StartActivityFromFragment set _TransitioningActivity, so the next
 * OnPause skips pausing the camera. OnPause then clears the flag, so any other pause, such as
 * leaving the app, pauses the camera.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using SelreBex.DrabetixNCAAFShared;
using Serilog;

namespace SelreBex.GarreRio
{
    [Activity(Label = "CameraActivity")]
    public class CameraActivity : BaseActivity
    {
        /// <summary>
        /// True only from a navigation call until the following OnPause.
        /// </summary>
        protected bool _TransitioningActivity;
        private static readonly string TAG = "CameraActivity";

        public CameraActivity()
        {
        }

        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // Resumed on every OnResume, whether or not the camera was paused; failures are
                // logged so the screen still appears.
                if (ApplicationManagerAndroid.Instance.CameraManager != null)
                    ApplicationManagerAndroid.Instance.CameraManager.Resume();
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Error resuming camera");
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (!_TransitioningActivity && ApplicationManagerAndroid.Instance.CameraManager != null)
                ApplicationManagerAndroid.Instance.CameraManager.Pause();
            // Cleared in every OnPause so the flag covers a single transition.
            _TransitioningActivity = false;
        }

        public override void OnBackPressed()
        {
            _TransitioningActivity = true;
            base.OnBackPressed();
        }

        public void StartInternalActivity(Intent intent)
        {
            _TransitioningActivity = true;
            StartActivity(intent);
        }

        public void StartInternalActivity(System.Type type)
        {
            _TransitioningActivity = true;
            StartActivity(type);
        }

        public void FinishInternalActivity()
        {
            _TransitioningActivity = true;
            Finish();
        }

        public void StartInternalActivityForResult(Intent intent, int requestCode)
        {
            _TransitioningActivity = true;
            StartActivityForResult(intent, requestCode);
        }

        public void StartInternalActivityForResult(System.Type type, int requestCode)
        {
            _TransitioningActivity = true;
            StartActivityForResult(type, requestCode);
        }

        public override void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode, Bundle options)
        {
            _TransitioningActivity = true;
            base.StartActivityFromFragment(fragment, intent, requestCode, options);
        }
    }
}
