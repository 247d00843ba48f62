/*
 * Displays live face-paint frames from the FacePaintManager in an ImageView, with an optional
 * diagnostics panel outside production. Subclasses must load a layout containing LiveImageView
 * through SetContentView, which checks the required views. Frames are subscribed in OnResume and
 * unsubscribed in OnPause, and only when the application manager is initialized. While one frame
 * is still waiting on the UI thread, FrameAvailable drops later frames.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using SelreBex.MiscUtilsXamarin;
using SelreBex.FacePaintSDKXamarin;

using Android.Graphics;
using Android.Views;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    [Activity(Label = "LiveActivity")]
    public class LiveActivity : CameraActivity
    {
        /// <summary>
        /// True when no frame is pending. It is set in FrameAvailable and reset inside the work
        /// posted to the UI thread, hence volatile.
        /// </summary>
        volatile bool imagePresented = true;

        protected DisplayImageType DisplayImage { get; set; }

        protected ImageView _LiveImageView;

        private View _FpsLayout;
        private TextView _DiagnosticsTextView;

        /// <summary>
        /// Static, so one setting applies to every instance. It is applied in SetContentView and on
        /// every OnResume.
        /// </summary>
        public static bool ShowFps { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            DisplayImage = DisplayImageType.FacePaint;
        }

        /// <summary>
        /// In production the fps layout is hidden and set to null, so OnResume and FrameAvailable
        /// skip all diagnostics.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);

            _LiveImageView = FindViewById<ImageView>(Resource.Id.LiveImageView);
            if (_LiveImageView == null)
            {
                throw new System.Exception("All activities derived from LiveActivity must have a ImageView with id LiveImageView");
            }

            _FpsLayout = FindViewById(Resource.Id.FpsLayout);
            if (_FpsLayout != null)
            {
                // if we're live, and we have an fps layout, hide it - we're not debug
                if (DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment == RuntimeEnvironment.Production)
                {
                    _FpsLayout.Visibility = ViewStates.Gone;
                    _FpsLayout = null;
                }
                else
                {
                    _DiagnosticsTextView = FindViewById<TextView>(Resource.Id.FpsTextView);
                    if (_DiagnosticsTextView == null)
                    {
                        throw new System.Exception("If your LiveActivity has a Fps Layout, it must also have the fps subviews");
                    }

                    _FpsLayout.Visibility = ShowFps ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!ApplicationManager.Instance.IsInitialized)
                return;

            // show or hide the fps layout if we have one
            if (_FpsLayout != null)
            {
                _FpsLayout.Visibility = ShowFps ? ViewStates.Visible : ViewStates.Gone;
            }

            // Source-image extraction is on only when DisplayImage is Source; OnCreate defaults it
            // to FacePaint.
            SetSourceImageExtraction();

            ApplicationManager.Instance.FacePaintManager.FrameAvailable += FrameAvailable;
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (!ApplicationManager.Instance.IsInitialized)
                return;

            ApplicationManager.Instance.FacePaintManager.FrameAvailable -= FrameAvailable;
            // Clears the bitmap so the view no longer shows the last frame's image once frames
            // stop arriving.
            _LiveImageView.SetImageBitmap(null);
        }

        private void SetSourceImageExtraction()
        {
            ApplicationManager.Instance.FacePaintManager.SetExtractSourceImage(DisplayImage == DisplayImageType.Source);
        }

        /// <summary>
        /// Running totals, touched only inside the UI-thread callback, that turn per-frame
        /// processing times into a rate.
        /// </summary>
        double processingFps = 0;
        double processingTime = 0;
        int processingCount = 0;

        private void FrameAvailable(FacePaintFrame frame)
        {            
            if (imagePresented)
            {
                imagePresented = false;

                // Adds a reference so the frame stays alive until the matching release in the
                // posted callback.
                frame.addRef();
                MiscUtils.RunOnUIThread(() => {

	                // protect against weird phones or LiveActivity being a child of a PhotoSnapFacePaintActivity
	                if (_LiveImageView != null && _LiveImageView.Handle != IntPtr.Zero)
	                {
	                    _LiveImageView.SetImageBitmap(frame.NativeImage);
	                }

	                imagePresented = true;

	                if (_FpsLayout != null)
	                {                    
	                    double dt = frame.ProcessingTime;
	                    processingTime += dt;
	                    ++processingCount;
	                    
	                    // The one-second threshold of 1,000,000 treats ProcessingTime as
	                    // microseconds. For example, 30 frames totalling 1,000,500 give
	                    // 1,000,000*30/1,000,500, about 29.98, and both totals then reset. The
	                    // value stays 0 until the first second has accumulated.
	                    const double oneSec = 1000 * 1000;
	                    if (processingTime > oneSec)
	                    {
	                        processingFps = oneSec * processingCount / processingTime;
	                        processingCount = 0;
	                        processingTime = 0;
	                    }

	                    _DiagnosticsTextView.Text = string.Format("Camera FPS: {0}\nOutput FPS: {1}\nImageConversion FPS: {2}\nIntegralImage FPS: {3}\nFaceDetection FPS: {4}\nTracking FPS: {5}\nPainting FPS: {6}\nProcessingFPS: {7}\nRes: {8}x{9}",
	                        frame.VideoFps.ToString("F2"), frame.OutputFps.ToString("F2"), frame.ImageConversionFps.ToString("F2"), frame.IntegralImageFps.ToString("F2"), frame.FaceDetectionFps.ToString("F2"), frame.TrackingFps.ToString("F2"), frame.PaintingFps.ToString("F2")
	                        , processingFps.ToString("F2"), frame.Width, frame.Height);
	                }
	                // Released only after the diagnostics have read the frame.
	                frame.release();
                });
            }
        }

    }
}
