/*
 * Opens one Android camera at a time, configures its preview size, frame-rate range, ISO and white
 * balance from a CameraSettings object, and streams preview frames to the VideoSampleAvailable
 * callback. StartPreviewing picks a camera by facing, opens it through SetupCamera, starts the
 * preview and records the current camera, size and capabilities. StopPreviewing, Pause, Resume,
 * ToggleCamera and the error callback all route through these two methods. Frames arrive in a
 * small pool of reusable buffers and are handed to a dedicated looper thread, where native
 * routines rotate them in place to match the display before they are passed on and returned to the
 * camera. _CameraLock serialises the camera fields between caller threads and that preview thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using ApxLabs.FastAndroidCamera;

using Java.Lang;

using SelreBex.MiscUtilsXamarin;

namespace SelreBex.CameraManagerXamarin
{
    public class CameraManager : ICameraManager, INonMarshalingPreviewCallback, Camera.IErrorCallback
    {
        /// <summary>
        /// Texture name given to the off-screen SurfaceTexture that receives the preview on API 11
        /// and later; frames are read from the callback buffers, not from this texture.
        /// </summary>
        private const int MAGIC_TEXTURE_ID = 10;
        /// <summary>
        /// Number of preview buffers queued in AddCallbackBuffers; each goes back to the camera
        /// after its frame is processed or dropped, so this is the pool the camera fills from.
        /// </summary>
        private const int CALLBACK_BUFFER_COUNT = 4;

        private static readonly string TAG = "CameraManager";

        /// <summary>
        /// Values are compared directly with (int)CameraInfo.Facing in StartPreviewing and
        /// HasCameraFacingDirection, so they must equal Android's facing constants: back is 0,
        /// front is 1.
        /// </summary>
        public enum CameraDirection
        {
            Back = 0,
            Front = 1
        }

        public enum CameraMode
        {
            /// <summary>
            /// Face tracking maps to the front camera's direction value.
            /// </summary>
            FACE_TRACKING = (int)CameraDirection.Front
        }

        /// <summary>
        /// Read by SetupCamera every time a camera is opened; the public SetISO, SetWhiteBalance
        /// and SetRecordingHint write back into it, so the choice is reapplied after a reopen or
        /// toggle.
        /// </summary>
        public class CameraSettings {
            /// <summary>
            /// Upper bound on preview width times height; the default allows 640x480 = 307200
            /// pixels.
            /// </summary>
            public int maxResolutionInPixels = (640*480);
            /// <summary>
            /// Frames per second; ChooseBestPreviewFps multiplies it by 1000 to compare with the
            /// camera's scaled fps ranges, so 30 becomes 30000.
            /// </summary>
            public int framerate = 30;
            /// <summary>
            /// Null or empty leaves the device's own ISO, and likewise white balance below,
            /// untouched when a camera is opened.
            /// </summary>
            public string iso = null;
            public string whiteBalance = null;
            public bool recordingHint = false;
        };

        /// <summary>
        /// Filled in by StartPreviewing from the open camera's supported sizes and fps ranges; all
        /// zero until a camera has been started.
        /// </summary>
        public class CameraCapabilities
        {
            public int maxFrameRate = 0;
            public int maxResolutionW = 0;
            public int maxResolutionH = 0;
        }

        /// <summary>
        /// Receives each frame as (buffer pointer, width, height, preview format) on the preview
        /// thread while _CameraLock is held; width and height are already swapped for 90 and 270
        /// degree rotations, and the pointer is valid only during the call because the buffer goes
        /// straight back to the camera afterwards.
        /// </summary>
        public Action<IntPtr, int, int, int> VideoSampleAvailable;
        /// <summary>
        /// Raised on an unknown camera error, or when a camera-server-died error cannot be
        /// recovered by reopening the camera.
        /// </summary>
        public System.Action FatalError;

        /// <summary>
        /// Chosen preview size in the sensor's own orientation, set by SetOptimalPreviewSize and
        /// used for the video-size and picture-size parameters; CurrentWidth and CurrentHeight swap
        /// them for display.
        /// </summary>
        private int _CurrentWidth = 0;
        private int _CurrentHeight = 0;
        private Camera _CurrentCamera = null;
        private Camera.CameraInfo _CurrentCameraInfo = null;
        private Camera.Size _CurrentPreviewSize  = null;
        private int _CurrentPreviewFormat;
        /// <summary>
        /// Guards the camera fields between caller threads and the preview thread; a C# lock is
        /// reentrant, so StartPreviewing can call StopPreviewing while holding it.
        /// </summary>
        private object _CameraLock = new object();
        /// <summary>
        /// Last requested facing; StopPreviewing does not clear it, so Resume and error recovery
        /// reopen the same side, and before any start it is 0 (back).
        /// </summary>
        private int _CurrentCameraDirection;
        private CameraSettings _CameraSettings;
        /// <summary>
        /// Default display, fetched on first use by GetDisplayRotation and then cached.
        /// </summary>
        private Display _Display;

        /// <summary>
        /// Static, so shared by every CameraManager instance; created on demand in
        /// SetPreviewTexture, then released and nulled by StopPreviewing.
        /// </summary>
        private static Android.Graphics.SurfaceTexture _SurfaceTexture;

        /// <summary>
        /// True while a frame is queued or running on the preview thread; it is set on the camera
        /// callback thread and cleared on the preview thread, hence volatile.
        /// </summary>
        private volatile bool _ProcessingPreviewFrame;
        /// <summary>
        /// Handler bound to the looper of _CameraPreviewThread; OnPreviewFrame posts frame work to
        /// it.
        /// </summary>
        private Android.OS.Handler _CameraPreviewHandler;
        private Java.Lang.Thread _CameraPreviewThread;

        /// <summary>
        /// Created once and never reset, so the resolution values only grow across cameras opened
        /// by this instance, while maxFrameRate is overwritten on each start.
        /// </summary>
        private CameraCapabilities _CameraCapabilities = new CameraCapabilities();
        /// <summary>
        /// Manual-reset event that the constructor blocks on until the preview thread has created
        /// its handler.
        /// </summary>
        private EventWaitHandle _ThreadCreatedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        public CameraManager(CameraSettings cameraSettings)
        {
            _CameraSettings = cameraSettings;
            WeakReference<CameraManager> weakThis = new WeakReference<CameraManager>(this);
            _CameraPreviewThread = new Java.Lang.Thread(()=>{
                // 10 is Java's maximum thread priority.
                Java.Lang.Thread.CurrentThread().Priority = 10;
                CameraManager strongThis;
                if (weakThis.TryGetTarget(out strongThis)){
                    // Looper.Prepare must run before new Handler() so the handler binds to this
                    // thread's looper; Looper.Loop then blocks, running posted frame work for the
                    // thread's lifetime.
                    Looper.Prepare();
                    strongThis._CameraPreviewHandler = new Handler();
                    strongThis._ThreadCreatedEvent.Set();
                    Looper.Loop();
                }
            });
            _CameraPreviewThread.Start();
            // Blocking here guarantees _CameraPreviewHandler is set before any camera can deliver
            // a frame to OnPreviewFrame.
            _ThreadCreatedEvent.WaitOne();
        }

        /// <summary>
        /// Both properties swap the stored size when the sample rotation is 90 or 270: a 640x480
        /// preview at rotation 90 gives (90/90)%2 = 1, so CurrentWidth is 480. They need an open
        /// camera, since CalcSampleRotation reads _CurrentCameraInfo.
        /// </summary>
        public int CurrentWidth {
            get {
                return (CalcSampleRotation() / 90) % 2 == 0 ? _CurrentWidth : _CurrentHeight;
            }
        }

        public int CurrentHeight {
            get {
                return (CalcSampleRotation() / 90) % 2 == 0 ? _CurrentHeight : _CurrentWidth;
            }
        }

        public void StartAutoFocus (Camera.IAutoFocusCallback cb)
        {
            // Does nothing when no camera is open; the check and the call are not under
            // _CameraLock.
            if (_CurrentCamera != null) {
                _CurrentCamera.AutoFocus (cb);
            }
        }

        #region Start/Stop Preview

        public void StartPreviewing(int direction)
        {
            lock (_CameraLock) {
                // Closes any open camera first, so at most one is held; a failure below therefore
                // leaves no camera open.
                StopPreviewing ();
                int findCameraId = -1;
                Camera.CameraInfo camInfo = new Camera.CameraInfo();
                int numCameras = Camera.NumberOfCameras;
                // Takes the first camera whose facing equals direction; a Java exception is thrown
                // when none matches.
                for (int i = 0; i < numCameras; i++)
                {
                    Camera.GetCameraInfo(i, camInfo);
                    if ((int)camInfo.Facing == direction) {
                        findCameraId = i;
                        break;
                    }
                }
                if (findCameraId == -1) {
                    if (direction == (int)CameraDirection.Front) {
                        throw new Java.Lang.Exception ("Front facing camera not found");
                    } else {
                        throw new Java.Lang.Exception ("Rear facing camera not found");
                    }
                }
                Camera camera = null;
                // An open or setup failure releases the partly opened camera and is rethrown
                // wrapped in System.Exception, leaving the current-camera fields null.
                try {
                    camera = Camera.Open(findCameraId);
                    SetupCamera(camera);
                } catch (Java.Lang.Exception e) {
                    if (camera != null) {
                        camera.Release();
                    }
                    throw new System.Exception("Failed to open the camera", e);
                }
                // A failed StartPreview also releases the camera before rethrowing.
                try {
                    camera.StartPreview();
                } catch (Java.Lang.Exception e) {
                    camera.Release();
                    throw new System.Exception("Failed to start camera preview", e);
                }
                // The current-camera fields are set only after the preview has started, so on any
                // earlier failure they stay as StopPreviewing left them.
                using (Camera.Parameters cameraParams = camera.GetParameters())
                {
                    Log.Info(TAG, cameraParams.Flatten());
                    _CurrentCamera = camera;
                    _CurrentCameraInfo = camInfo;
                    _CurrentPreviewSize = cameraParams.PreviewSize;
                    _CurrentPreviewFormat = (int)cameraParams.PreviewFormat;
                    _CurrentCameraDirection = direction;

                    // When SupportedVideoSizes is null, preview sizes are scanned instead; the
                    // widest entry sets maxResolutionW and its height sets maxResolutionH.
                    IList<Camera.Size> sizes = cameraParams.SupportedVideoSizes;
                    if (sizes == null)
                    {
                        sizes = cameraParams.SupportedPreviewSizes;
                    }
                    foreach (var size in sizes)
                    {
                        // Strict greater-than keeps the first of equally wide sizes and never
                        // lowers a value recorded for an earlier camera.
                        if (size.Width > _CameraCapabilities.maxResolutionW)
                        {
                            _CameraCapabilities.maxResolutionW = size.Width;
                            _CameraCapabilities.maxResolutionH = size.Height;
                        }
                    }

                    IList<int[]> fpsRanges = cameraParams.SupportedPreviewFpsRange;
                    if (fpsRanges != null && fpsRanges.Count > 0)
                    {
                        // The upper bound of the last listed range is taken as the maximum frame
                        // rate, still in the camera's units of fps times 1000.
                        int[] maxRange = fpsRanges[fpsRanges.Count - 1];
                        _CameraCapabilities.maxFrameRate = maxRange[1];
                    }
                }
            }
        }

        public CameraCapabilities GetCameraCapabilities()
        {
            return _CameraCapabilities;
        }

        public void StopPreviewing()
        {
            lock (_CameraLock) {
                if(_CurrentCamera != null) {
                    // The preview is stopped before release; the fields are cleared so the getters
                    // and parameter setters see no camera.
                    _CurrentCamera.StopPreview ();
                    _CurrentCamera.Release ();
                    _CurrentCamera = null;
                    _CurrentCameraInfo = null;
                    _CurrentPreviewSize = null;

                    // The shared texture is released here and recreated by SetPreviewTexture on
                    // the next start.
                    _SurfaceTexture.Release();
                    _SurfaceTexture = null;

                    _CurrentPreviewFormat = 0;
                }
            }
        }

        #endregion

        #region Pause/Resume

        /// <summary>
        /// Closes the camera but keeps _CurrentCameraDirection for Resume.
        /// </summary>
        public void Pause()
        {
            StopPreviewing ();
        }

        /// <summary>
        /// Reopens the last-used side only when no camera is open; exceptions from StartPreviewing
        /// reach the caller.
        /// </summary>
        public void Resume()
        {
            // Restart the camera stream
            if (_CurrentCamera == null) {
                StartPreviewing (_CurrentCameraDirection);
            }
        }

        #endregion

        #region Toggle Camera

        public override void ToggleCamera()
        {
            // With exactly one camera there is nothing to switch to; any other count goes on and
            // lets StartPreviewing report a missing side.
            if (GetNumberOfCameras() == 1)
                return;

            int prevDirection = _CurrentCameraDirection;
            int toggledDirection = (int)CameraDirection.Back;
            // Front switches to back, and anything else switches to front.
            if (prevDirection == (int)CameraDirection.Front)
                toggledDirection = (int)CameraDirection.Back;
            else
                toggledDirection = (int)CameraDirection.Front;

            try {
                StartPreviewing(toggledDirection);
                // DeviceChanged fires only after the new camera has started; StartPreviewing
                // closes the old camera first, so a failure here leaves none open until the retry
                // below.
                if (DeviceChanged != null) {
                    DeviceChanged();
                }
            } catch (System.Exception e) {
                Log.Warn(TAG, "Failed to toggle camera. Attempting to start up previous camera", e);
                // If we failed to switch over and the camera was close, try starting up the previous one. We might be able to recover
                try {
                    StartPreviewing(prevDirection);
                } catch (System.Exception e2) {
                    Log.Warn(TAG, "Failed to start previous camera after toggle failure. Giving up", e2);
                }
            }
        }

        #endregion

        #region Camera State Information

        public int GetNumberOfCameras()
        {
            return Camera.NumberOfCameras;
        }

        /// <summary>
        /// Uses the same facing comparison as StartPreviewing without opening a camera, so a side
        /// can be checked before a start or toggle.
        /// </summary>
        public bool HasCameraFacingDirection(int direction)
        {
            int numCameras = Camera.NumberOfCameras;
            for (int i = 0; i < numCameras; i++)
            {
                Camera.CameraInfo camInfo = new Camera.CameraInfo();
                Camera.GetCameraInfo(i, camInfo);
                if ((int)camInfo.Facing == direction)
                {
                    return true;
                }
            }
            return false;
        }

        public Camera GetCurrentCamera()
        {
            return _CurrentCamera;
        }

        public CameraDirection GetCurrentCameraDirection()
        {
            // Any stored value other than front, including the default 0, is reported as back.
            return (_CurrentCameraDirection == (int)CameraDirection.Front ? CameraDirection.Front : CameraDirection.Back);
        }

        public Camera.CameraInfo GetCurrentCameraInfo()
        {
            return _CurrentCameraInfo;
        }

        public int GetCurrentPreviewFormat()
        {
            return _CurrentPreviewFormat;
        }

        #endregion

        #region Camera Parameters

        /// <summary>
        /// Applies the value to the open camera at once and records it so SetupCamera reapplies it
        /// later; with no camera open, nothing is applied or recorded. An ISO the camera does not
        /// list leaves its parameters unchanged but is still recorded.
        /// </summary>
        public void SetISO(string iso) {
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    SetISO(parameters, iso);
                    _CurrentCamera.SetParameters(parameters);
                    _CameraSettings.iso = iso;
                }
            }
        }

        /// <summary>
        /// Same pattern as SetISO: applied only if the open camera supports the value, and
        /// remembered for later opens.
        /// </summary>
        public void SetWhiteBalance(string whiteBalance)
        {
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    SetWhiteBalance(parameters, whiteBalance);
                    _CurrentCamera.SetParameters(parameters);
                    _CameraSettings.whiteBalance = whiteBalance;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no camera is open.
        /// </summary>
        public string GetWhiteBalance()
        {
            string whiteBalance = string.Empty;
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    whiteBalance = parameters.WhiteBalance;
                }
            }
            return whiteBalance;
        }

        /// <summary>
        /// Returns an empty list when no camera is open, otherwise the camera's supported values.
        /// </summary>
        public IList<string> GetSupportedWhiteBalance()
        {
            IList<string> supportedWhiteBalance = new List<string>();
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    supportedWhiteBalance = parameters.SupportedWhiteBalance;
                }
            }
            return supportedWhiteBalance;
        }

        /// <summary>
        /// Records the hint in _CameraSettings, from which SetupCamera applies it whenever a camera
        /// is opened; does nothing when no camera is open.
        /// </summary>
        public void SetRecordingHint(bool recordingHint)
        {
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    SetRecordingHint(parameters, recordingHint);
                    _CameraSettings.recordingHint = recordingHint;
                }
            }
        }

        #endregion

        #region Camera Management

        /// <summary>
        /// Order matters here. The preview size must be chosen before SetRecordingHint, which
        /// writes video-size and picture-size from _CurrentWidth and _CurrentHeight, and before
        /// AddCallbackBuffers, which sizes its buffers from this same parameters object.
        /// </summary>
        private void SetupCamera(Camera camera) {
            using (var parameters = camera.GetParameters())
            {
                SetOptimalPreviewSize(parameters);
                SetOptimalPreviewFps(parameters);
                SetRecordingHint(parameters, _CameraSettings.recordingHint);
                if (!string.IsNullOrEmpty(_CameraSettings.iso)) {
                    SetISO(parameters, _CameraSettings.iso);
                }
                if (!string.IsNullOrEmpty(_CameraSettings.whiteBalance)) {
                    SetWhiteBalance(parameters, _CameraSettings.whiteBalance);
                }
                // Asks for yuv420sp video frames through the raw key-value interface of the
                // parameters.
                parameters.Set("video-frame-format", "yuv420sp");
                // A rejected parameter set is only logged; setup continues, and the buffers are
                // still sized from the preview size requested in this parameters object.
                try {
                    camera.SetParameters(parameters);
                } catch (System.Exception e) {
                    Log.Warn(TAG, "Failed setting camera parameters", e);
                }

                AddCallbackBuffers(camera, parameters);
            }
            
            // Registers this object for frames, which arrive as a raw pointer to the Java array,
            // and for camera errors.
            camera.SetNonMarshalingPreviewCallback(this);
            camera.SetErrorCallback(this);

            // On API 11 and later the preview goes to an off-screen SurfaceTexture; earlier
            // versions are given a null preview display.
            if ((int)Build.VERSION.SdkInt >= 11) { // Android 3.0.x (Honeycomb)
                SetPreviewTexture(camera);
            } else {
                SetPreviewDisplay(camera);
            }
        }

        /// <summary>
        /// Sorts the supported sizes largest first and takes the first one within
        /// maxResolutionInPixels: given 1280x720 (921600), 640x480 (307200) and 320x240 with the
        /// default cap, 640x480 is chosen.
        /// </summary>
        private void SetOptimalPreviewSize(Camera.Parameters parameters)
        {
            List<Camera.Size> sizes = new List<Camera.Size>(parameters.SupportedPreviewSizes);
            sizes.Sort(new DescendingSizeComparator());
            Camera.Size selectedSize = null;

            foreach(var size in sizes) {
                int numPixels = size.Width * size.Height;
                if (numPixels <= _CameraSettings.maxResolutionInPixels){
                    selectedSize = size;
                    _CurrentWidth = size.Width;
                    _CurrentHeight = size.Height;
                    break;
                }
            }

            // If every size exceeds the cap, the largest is used; _CurrentWidth and _CurrentHeight
            // are only set inside the loop, so in that case they keep their previous values.
            if (selectedSize == null)
            {
                selectedSize = sizes[0];
            }

            parameters.SetPreviewSize(selectedSize.Width, selectedSize.Height);
        }

        private void SetOptimalPreviewFps(Camera.Parameters parameters)
        {
            int[] previewFps = ChooseBestPreviewFps(parameters.SupportedPreviewFpsRange);
            parameters.SetPreviewFpsRange(previewFps[0], previewFps[1]);
        }

        /// <summary>
        /// Returns the open camera's current fps range as {min, max} in fps times 1000, or {0, 0}
        /// when no camera is open.
        /// </summary>
        public int[] GetOptimalPreviewFps()
        {
            int[] fps = new int[2];
            if (_CurrentCamera != null)
            {
                using (var parameters = _CurrentCamera.GetParameters())
                {
                    parameters.GetPreviewFpsRange(fps);
                }
            }
            return fps;
        }

        /// <summary>
        /// Among ranges whose maximum reaches the requested rate, prefers the non-fixed one with
        /// the largest maximum; if there is none, it takes the widest of all ranges. With 30 fps
        /// and [15000,30000], [30000,30000], [7500,60000], all three qualify, and after sorting
        /// [7500,60000] is the last non-fixed range, so it is returned.
        /// </summary>
        private int[] ChooseBestPreviewFps(IList<int[]> fpsRanges)
        {
            int desiredFramerate = _CameraSettings.framerate * 1000;

            // See if we can find an exact match
            List<int[]> sortedFpsRanges = new List<int[]>(fpsRanges).FindAll(range =>
                {
                    return range[1] >= desiredFramerate;
                });

            // Sorted ascending by maximum, so the loop's last assignment is the variable range
            // with the highest maximum.
            sortedFpsRanges.Sort((x, y) => x[1] - y[1]);

            int minFpsRange = -1;
            int maxFpsRange = -1;

            // Go through our sorted ranges and set the range to be the last range that is not fixedFps
            foreach (int[] range in sortedFpsRanges)
            {
                int minFramerate = range[0];
                int maxFramerate = range[1];

                if (minFramerate != maxFramerate)
                {
                    minFpsRange = minFramerate;
                    maxFpsRange = maxFramerate;
                }
            }

            // If we weren't able to find an exact match that isn't fixedFps, attempt to find something closes
            if (minFpsRange == -1)
            {
                // In this fallback over all ranges, the widest max-min span wins and ties go to
                // the higher maximum: for [15000,15000] and [20000,20000] both spans are 0, so
                // [20000,20000] is chosen. An empty list returns {-1, -1}.
                int widestRange = -1;
                foreach (int[] range in fpsRanges)
                {
                    int minFramerate = range[0];
                    int maxFramerate = range[1];

                    int newRange = maxFramerate - minFramerate;
                    if (widestRange == -1 || newRange > widestRange)
                    {
                        minFpsRange = minFramerate;
                        maxFpsRange = maxFramerate;
                        widestRange = newRange;
                    }
                    else if (newRange == widestRange && maxFramerate > maxFpsRange)
                    {
                        minFpsRange = minFramerate;
                        maxFpsRange = maxFramerate;
                    }
                }
            }

            return new int[]{minFpsRange, maxFpsRange};
        }

        /// <summary>
        /// Besides the hint, sets video-size and picture-size to the current preview size, so it
        /// must run after SetOptimalPreviewSize.
        /// </summary>
        private void SetRecordingHint(Camera.Parameters parameters, bool recordingHint)
        {
            parameters.SetRecordingHint(recordingHint);
            parameters.Set("video-size", string.Format("{0}x{1}", _CurrentWidth, _CurrentHeight));
            parameters.Set("picture-size", string.Format("{0}x{1}", _CurrentWidth, _CurrentHeight));
        }

        /// <summary>
        /// Looks up the supported ISO list under several vendor keys in turn and uses the first one
        /// that exists.
        /// </summary>
        private void SetISO(Camera.Parameters parameters, string iso)
        {
            // Need to manually pull this value. Found logic here: https://code.google.com/p/android/issues/detail?id=6207#c58
            string supportedValues = parameters.Get("iso-values");
            if (supportedValues == null)
            {
                supportedValues = parameters.Get("iso-mode-values");
                if (supportedValues == null)
                {
                    supportedValues = parameters.Get("iso-speed-values");
                    if (supportedValues == null)
                    {
                        supportedValues = parameters.Get("nv-picture-iso-values");
                    }
                }
            }

            IList<string> splitValues = null;
            if (supportedValues != null && supportedValues.Length > 0)
            {
                // The list is comma separated and entries are kept as given, with no trimming, so
                // the match below is exact.
                string[] values = supportedValues.Split(',');
                if (values != null && values.Length > 0)
                {
                    splitValues = new List<string>();
                    for (var i = 0; i < values.Length; ++i)
                    {
                        splitValues.Add(values[i]);
                    }
                }
            }

            const string key = "iso";
            if (key != null)
            {
                if (splitValues == null)
                {
                    // When no key reports a list, the requested value is checked against this
                    // default list instead.
                    splitValues = new List<string>();
                    splitValues.Add("auto");
                    splitValues.Add("100");
                    splitValues.Add("200");
                    splitValues.Add("400");
                    splitValues.Add("800");
                    splitValues.Add("1600");
                }

                // The iso key is written only for a listed value; anything else leaves the
                // parameters unchanged.
                if (splitValues.Contains(iso))
                {
                    parameters.Set(key, iso);
                }
            }
        }

        private void SetWhiteBalance(Camera.Parameters parameters, string whiteBalance)
        {
            // Writes the value only when the camera lists it as supported; otherwise the parameter
            // is left as it is.
            if (parameters.SupportedWhiteBalance.Contains(whiteBalance))
            {
                parameters.WhiteBalance = whiteBalance;
            }
        }

        /// <summary>
        /// Each buffer holds one frame of width x height x bits per pixel / 8 bytes: 640x480 in a
        /// 12-bit format such as NV21 is 640*480*12/8 = 460800 bytes.
        /// </summary>
        private void AddCallbackBuffers(Camera camera, Camera.Parameters parameters)
        {
            Camera.Size previewSize = parameters.PreviewSize;
            int bufferSize = previewSize.Height * previewSize.Width * Android.Graphics.ImageFormat.GetBitsPerPixel(parameters.PreviewFormat) / 8;
            for (int i = 0; i < CALLBACK_BUFFER_COUNT; ++i)
            {
                FastJavaByteArray buffer = new FastJavaByteArray(bufferSize);
                camera.AddCallbackBuffer(buffer);
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Creates the shared texture only if none exists, then attaches it as the preview target.
        /// </summary>
        private void SetPreviewTexture(Camera camera)
        {
            if (_SurfaceTexture == null)
            {
                _SurfaceTexture = new Android.Graphics.SurfaceTexture(MAGIC_TEXTURE_ID);
            }
            camera.SetPreviewTexture(_SurfaceTexture);
        }

        private void SetPreviewDisplay(Camera camera)
        {
            // On versions before API 11 the preview is started with no display surface.
            camera.SetPreviewDisplay(null);
        }

        #endregion

        #region INonMarshalingPreviewCallback Implementation

        /// <summary>
        /// Runs on the camera's callback thread, and at most one frame is in flight. If none is,
        /// the buffer is posted to the preview thread for rotation and delivery; otherwise it is
        /// handed straight back, which drops that frame.
        /// </summary>
        unsafe void INonMarshalingPreviewCallback.OnPreviewFrame(IntPtr data, Camera camera)
        {
            if (data == IntPtr.Zero) {
                return;
            }

            // Wraps the Java array behind the pointer so it can be read natively and later
            // returned with AddCallbackBuffer.
            FastJavaByteArray buffer = new FastJavaByteArray (data, true);
            if (!_ProcessingPreviewFrame) {
                _ProcessingPreviewFrame = true;
                _CameraPreviewHandler.Post (() => {
                    lock (_CameraLock) {
                        // The camera may have been closed between posting and running; in that
                        // case the buffer is not returned and only the flag is cleared.
                        if (_CurrentCamera != null) {
                            if (VideoSampleAvailable != null) {
                                int rotation = CalcSampleRotation();
                                // Sample dimensions follow the rotation, so a 640x480 preview
                                // rotated 270 is delivered as 480x640.
                                int sampleWidth = ((rotation / 90) % 2 == 0) ? (_CurrentPreviewSize.Width) : (_CurrentPreviewSize.Height);
                                int sampleHeight = ((rotation / 90) % 2 == 0) ? (_CurrentPreviewSize.Height) : (_CurrentPreviewSize.Width);

                                // Front-camera frames are mirrored as well as rotated; both
                                // routines work in place on the buffer, using the preview's
                                // unrotated width and height.
                                if (_CurrentCameraInfo.Facing == Android.Hardware.CameraFacing.Front)
                                {
                                    RotateFlipYUVBuffer((IntPtr)buffer.Raw, _CurrentPreviewSize.Width, _CurrentPreviewSize.Height, rotation);
                                }
                                else
                                {
                                    RotateYUVBuffer((IntPtr)buffer.Raw, _CurrentPreviewSize.Width, _CurrentPreviewSize.Height, rotation);
                                }


                                VideoSampleAvailable((IntPtr)buffer.Raw, sampleWidth, sampleHeight, _CurrentPreviewFormat);
                            }
                            // The buffer goes back to the camera right after the callback, so
                            // subscribers must copy any data they keep.
                            _CurrentCamera.AddCallbackBuffer(buffer);
                            buffer.Dispose();
                        }
                        // Cleared inside the lock whether or not a camera is still open, which
                        // lets the next frame be processed.
                        _ProcessingPreviewFrame = false;
                    }
                });
            } else {
                // In case we returned the buffer back but toggled the flag before it was scheduled to run
                // Return the buffer instead of processing it
                lock (_CameraLock)
                {
                    // Returns the buffer only while a camera is open and the wrapper still holds a
                    // Java handle.
                    if (_CurrentCamera != null && buffer.Handle != IntPtr.Zero)
                    {
                        _CurrentCamera.AddCallbackBuffer(buffer);
                        buffer.Dispose ();
                    }
                }
            }
        }

        #endregion

        #region Camera.IErrorCallback Implementation

        /// <summary>
        /// Unknown errors are reported through FatalError. A server-died error closes the camera
        /// and reopens the same side, raising FatalError only if that fails; other error codes are
        /// ignored.
        /// </summary>
        void Camera.IErrorCallback.OnError(CameraError error, Camera camera)
        {
            switch (error)
            {
            case CameraError.Unknown:
                Android.Util.Log.Error (TAG, "Unkown camera error");
                if (FatalError != null)
                    FatalError ();
                break;
            case CameraError.ServerDied:
                Android.Util.Log.Error (TAG, "Camera server died");
                StopPreviewing ();
                try {
                    // Try to blindly restart the camera, we might be able to salvage this
                    StartPreviewing(_CurrentCameraDirection);
                } catch(System.Exception e) {
                    Android.Util.Log.Warn(TAG, "Failed to start previewing.", e);
                    if (e is Java.Lang.Exception) {
                        (e as Java.Lang.Exception).PrintStackTrace ();
                    }
                    if (FatalError != null) {
                        FatalError ();
                    }
                }
                break;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gives the rotation that makes a frame match the display. Front: (orientation + display)
        /// % 360; back: (orientation - display + 360) % 360. A back camera at 90 with the display
        /// at 90 gives 0, and a front camera at 270 with the display at 0 gives 270. Requires an
        /// open camera, since it reads _CurrentCameraInfo.
        /// </summary>
        private int CalcSampleRotation()
        {
            int cameraRotation = 0;
            if (_CurrentCameraInfo.Facing == Android.Hardware.CameraFacing.Front)
            {
                cameraRotation = (GetCameraRotation() + GetDisplayRotation()) % 360;
            }
            else
            {
                cameraRotation = (GetCameraRotation() - GetDisplayRotation() + 360) % 360;
            }
            return cameraRotation;
        }

        private int GetCameraRotation()
        {
            return _CurrentCameraInfo.Orientation;
        }
            
        /// <summary>
        /// Converts Display.Rotation, counted in quarter turns 0 to 3, into degrees, so rotation 1
        /// becomes 90.
        /// </summary>
        private int GetDisplayRotation()
        {
            if (_Display == null) {
                IWindowManager windowManager = Android.App.Application.Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<IWindowManager>();
                _Display = windowManager.DefaultDisplay;
            }
            if (DeviceUtils.IsSimulator()) {
                // When DeviceUtils.IsSimulator is true, one extra quarter turn is added, so
                // rotation 0 reports 90 and rotation 3 reports 360.
                return ((int)_Display.Rotation + 1) * 90;
            } else {
                return (int)_Display.Rotation * 90;
            }
        }

        /// <summary>
        /// Dispatches by rotation to native routines that work in place; any value other than 0,
        /// 90, 180 or 270 leaves the buffer untouched. Width and height are the unrotated preview
        /// size.
        /// </summary>
        public static void RotateFlipYUVBuffer(IntPtr buffer, int width, int height, int rotation)
        {
            switch (rotation)
            {
            case 0:
                FlipYUVBufferHorizontalNative (buffer, width, height);
                break;
            case 90:
                RotateYUVBuffer2ReversePortraitFlipHorizontalNative (buffer, width, height);
                break;
            case 180:
                RotateYUVBuffer2ReverseLandscapeFlipHorizontalNative (buffer, width, height);
                break;
            case 270:
                RotateYUVBuffer2PortraitFlipHorizontalNative (buffer, width, height);
                break;
            }
        }

        /// <summary>
        /// Same dispatch without mirroring; rotation 0 calls the native copy routine.
        /// </summary>
        public static void RotateYUVBuffer(IntPtr buffer, int width, int height, int rotation)
        {
            switch (rotation)
            {
            case 0:
                CopyYUVBufferNative (buffer, width, height);
                break;
            case 90:
                RotateYUVBuffer2ReversePortraitNative (buffer, width, height);
                break;
            case 180:
                RotateYUVBuffer2ReverseLandscapeNative (buffer, width, height);
                break;
            case 270:
                RotateYUVBuffer2PortraitNative (buffer, width, height);
                break;
            }
        }

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "flipYUVBufferHorizontalNative")]
        private static extern void FlipYUVBufferHorizontalNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2ReversePortraitFlipHorizontalNative")]
        private static extern void RotateYUVBuffer2ReversePortraitFlipHorizontalNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2ReverseLandscapeFlipHorizontalNative")]
        private static extern void RotateYUVBuffer2ReverseLandscapeFlipHorizontalNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2PortraitFlipHorizontalNative")]
        private static extern void RotateYUVBuffer2PortraitFlipHorizontalNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "copyYUVBufferNative")]
        private static extern void CopyYUVBufferNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2ReversePortraitNative")]
        private static extern void RotateYUVBuffer2ReversePortraitNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2ReverseLandscapeNative")]
        private static extern void RotateYUVBuffer2ReverseLandscapeNative(IntPtr byteArray, int width, int height);

        [System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "rotateYUVBuffer2PortraitNative")]
        private static extern void RotateYUVBuffer2PortraitNative(IntPtr byteArray, int width, int height);

        /// <summary>
        /// Orders sizes by pixel count, largest first, by returning the second count minus the
        /// first.
        /// </summary>
        private class DescendingSizeComparator : IComparer<Camera.Size>
        {
            public int Compare(Camera.Size size1, Camera.Size size2)
            {
                int numPixels1 = size1.Width * size1.Height;
                int numPixels2 = size2.Width * size2.Height;
                return numPixels2 - numPixels1;
            }
        }

        #endregion
    }
}
