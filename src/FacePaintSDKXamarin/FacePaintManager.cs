/*
 * Wraps the native FacePaint SDK for Xamarin Android. Camera samples or image files are written
 * into a ring of two native input frames. Each frame is then either handed straight to the SDK or
 * queued for a background thread, which paces submissions by a smoothed processing time. Each
 * native output callback becomes a pooled, reference-counted FacePaintFrame carrying an Android
 * bitmap, tracking points, face box and per-stage rates; it is passed to FrameAvailable and goes
 * back to the pool once released. The other native callbacks are forwarded to public Action
 * fields, each called only when set.
 */
using SelreBex.swig.FacePaintSDK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace SelreBex.FacePaintSDKXamarin
{
    public class FacePaintFrame
    {
		/// <summary>
		/// Shared by every manager and guarded by lock(pool). It holds released frames for reuse by
		/// get(), which takes the oldest one first.
		/// </summary>
		private static readonly LinkedList<FacePaintFrame> pool = new LinkedList<FacePaintFrame>();

        public RectangleF FaceBox { get; set; }
        protected IImage _Image = null;
        public IImage Image
        {
			get
			{
				return _Image;
			}
            // Setting an image caches its size and buffer pointer, then copies the pixels into
            // NativeImage. A null value throws on the first GetWidth call.
            set
            {
                _Image = value;
                Width = _Image.GetWidth();
                Height = _Image.GetHeight();
                ImageBuffer = _Image.GetBuffer();
                ConstructNativeImage();
            }
        }
        public IntPtr ImageBuffer { get; private set; }
        public bool FacePaintSucceeded { get; set; }
        public int ImageNumber { get; set; }
        public double OutputFps { get; set; }
        public long ProcessingTime { get; set; }
        public long TimeStamp { get; set; }
        public List<PointF> TrackingPoints { get; set; }
        public double VideoFps { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public double ImageConversionFps { get; set; }
        public double IntegralImageFps { get; set; }
        public double FaceDetectionFps { get; set; }
        public double TrackingFps { get; set; }
        public double PaintingFps { get; set; }
        public double AnimationNodeFps { get; set; }

        public Android.Graphics.Bitmap NativeImage { get; private set; }
        /// <summary>
        /// Reuses the existing bitmap when its size matches the image, and only recycles and
        /// reallocates it on a size change. A pooled frame fed equal-sized images therefore keeps
        /// one bitmap.
        /// </summary>
        private void ConstructNativeImage()
        {
            // It is assumed that our native image is an RGBA
            if (NativeImage == null || NativeImage.Width != Width || NativeImage.Height != Height)
            {
                if (NativeImage != null)
                {
                    NativeImage.Recycle();
                    NativeImage.Dispose();
                }
                // HasAlpha false tells Android to treat the ARGB_8888 pixels as opaque.
                NativeImage = Android.Graphics.Bitmap.CreateBitmap(Width, Height, Android.Graphics.Bitmap.Config.Argb8888);
				NativeImage.HasAlpha = false;
            }
            // Native pixel copy into the bitmap, called through its JNI entry point with the
            // current JNI environment and a zero class handle. The image buffer address is passed
            // as a 64-bit integer.
            facePaintImageBuffer2BitmapNative(Android.Runtime.JNIEnv.Handle, IntPtr.Zero, _Image.GetBuffer().ToInt64(), NativeImage.Handle);

        }

        /// <summary>
        /// Counts holders of this frame. addRef and release change it under lock(this), and
        /// reaching zero or below hands the frame back to the pool.
        /// </summary>
        private int refCount;

        /// <summary>
        /// Private, so frames are obtained only through get(), which recycles pooled instances.
        /// </summary>
        private FacePaintFrame() { }

        /// <summary>
        /// Returns this so a caller can take a reference in one expression. A handler that keeps a
        /// frame beyond its FrameAvailable call must call this, and later call release.
        /// </summary>
        public FacePaintFrame addRef()
        {
			lock (this)
			{
				refCount++;
				return this;
			}
        }

        public void release()
        {
			lock (this)
			{
				refCount--;
				// At zero the image is disposed and the frame is pooled. The other properties keep
				// their old values until OnFrameAvailable overwrites them on reuse.
				if (refCount <= 0)
				{
					Image.Dispose();
					lock (pool)
					{
						// The Contains check keeps an extra release from putting the same frame in
						// the pool twice, where get() could hand it to two callers.
						if (!pool.Contains(this))
                            pool.AddLast(this);
					}
				}
			}
        }

        /// <summary>
        /// Takes the oldest pooled frame or, when the pool is empty, creates a new one. The frame's
        /// refCount is whatever release left it at.
        /// </summary>
        public static FacePaintFrame get()
		{
			FacePaintFrame frame;
			lock (pool)
			{
                frame = (pool.First != null) ? pool.First.Value : null;
                if (frame == null)
                {
                    frame = new FacePaintFrame();
                }
                else
                {
                    pool.RemoveFirst();
                }
            }
			return frame;
		}

		#region Native Methods

		/// <summary>
		/// Binds to the native export under its JNI-style name in the FacePaintSDK library, which
		/// FacePaintManager's static constructor loads.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("FacePaintSDK", EntryPoint = "Java_com_selrebex_facepaintsdk_ImageUtils_facePaintImageBuffer2BitmapNative")]
		public static extern void facePaintImageBuffer2BitmapNative(IntPtr JNIEnv, IntPtr jclass, long iImageBuffer, IntPtr bitmap);
		#endregion //Native Methods

	}

    /// <summary>
    /// The parameterless constructor is protected and creates no SDK instance, so a usable manager
    /// comes from the license-string constructor or from a subclass that sets _FacePaint itself.
    /// </summary>
    public class FacePaintManager
    {
        /// <summary>
        /// With 2.0 here, the input thread sleeps for half the smoothed processing time, divided by
        /// 1000, between submissions.
        /// </summary>
        static readonly double MAX_FRAMES_IN_PIPELINE = 2.0;
        /// <summary>
        /// Weight kept by the old average; each new sample contributes the remaining 0.8.
        /// </summary>
        static readonly double FRAME_PROCESSING_TIME_DAMPENING_FACTOR = 0.2;
        /// <summary>
        /// Processing times at or above this are left out of the average.
        /// </summary>
        static readonly long MAX_PROCESSING_TIME = 2000000;
        /// <summary>
        /// Serializes writes into the input ring, calls to Process and changes to
        /// _InputFrameBufferIndex between the caller's thread and the input thread.
        /// </summary>
        private object _FrameLock = new object();

        /// <summary>
        /// NUM_FRAMES_IN_QUEUE only sets the queue's initial capacity. NUM_FRAMES_IN_BUFFER is the
        /// ring size, and also the number of output frames dropped after
        /// DiscardInputFrameBufferFrames.
        /// </summary>
        protected static int NUM_FRAMES_IN_QUEUE = 1;
        protected static int NUM_FRAMES_IN_BUFFER = 2;

        // _InputFrameBuffer will help us avoid giving FacePaint SDK a frame
        // that is already being processed and hasn't finished processing yet
        protected List<IInputFrameFacePaint> _InputFrameBuffer = new List<IInputFrameFacePaint>();
        /// <summary>
        /// Slot the next sample is written into. It wraps modulo NUM_FRAMES_IN_BUFFER: 0, 1, 0, 1
        /// and so on.
        /// </summary>
        protected int _InputFrameBufferIndex;
        // _InputFrameQueue will help us buffer the input frames for asynchronous
        // processing, currently there will be no more than one frame in the buffer
        // as we skip a frame if there's already one in the buffer
        private Queue<IInputFrameFacePaint> _InputFrameQueue = new Queue<IInputFrameFacePaint>(NUM_FRAMES_IN_QUEUE);

        protected IFacePaintInternal _FacePaint = null;
        /// <summary>
        /// A single output frame reused on every callback. GetLatestOutput overwrites it each time,
        /// and OnFrameAvailable copies what it needs into a FacePaintFrame.
        /// </summary>
        protected IOutputFrameFacePaint _OutputFrame = null;

        private bool _ExtractSourceImage = false;

        protected FacePaintManager()
        {
            // Sets LANG to C for the process before a constructor creates the SDK instance.
            Environment.SetEnvironmentVariable("LANG", "C");

            _CalibrationCallback = new CalibrationCallback(this);
            _PreprocessingCallback = new PreprocessingCallback(this);
            _TriggerFireCallback = new TriggerFireCallback(this);
            _LoggingCallback = new LoggingCallback(this);
            _OutputCallback = new OutputCallback(this);

            // Created here but started only by SetThrottleInput(true). A Thread cannot be
            // restarted, so turning throttling back on starts a new one.
            _InputThread = new Thread(new ThreadStart(InputThreadFunc));
        }

        /// <summary>
        /// Loads libFacePaintSDK.so from the app's native library folder once per process, before
        /// any instance can call into it.
        /// </summary>
        static FacePaintManager()
        {
            Java.Lang.JavaSystem.Load(Android.App.Application.Context.ApplicationInfo.NativeLibraryDir + "/libFacePaintSDK.so");
        }

        /// <summary>
        /// this() runs first and creates the callback objects and the input thread, because they
        /// must exist before being registered here. Then one output frame and the ring of input
        /// frames are allocated.
        /// </summary>
        public FacePaintManager(String licenseString) : this()
        {
            _FacePaint = FacePaintSDK.CreateFacePaintInternal(licenseString);

            _FacePaint.AddCalibrationCallback(_CalibrationCallback);
            _FacePaint.AddPreprocessingCallback(_PreprocessingCallback);
            _FacePaint.AddTriggerFireCallback(_TriggerFireCallback);
            _FacePaint.AddLoggingCallback(_LoggingCallback);
            _FacePaint.AddOutputCallback(_OutputCallback);
            _OutputFrame = _FacePaint.CreateOutputFrame();
            
            // create the input buffers to help smooth out/sync the video and images
            for (int i = 0; i < NUM_FRAMES_IN_BUFFER; i++)
            {
                _InputFrameBuffer.Add(_FacePaint.CreateInputFrame());
            }

            _InputFrameBufferIndex = 0;

            // By default we do not want to extract the source image
            SetExtractSourceImage(false);
        }

		public void Start()
		{
            _FacePaint.Start();
		}

        public void Stop()
		{
            _FacePaint.Stop();
		}


		// sets the tracking model to be used, file path will need to be the OS representation
		public void SetTrackingModel(String trackingModelFilePath)
        {
            _FacePaint.SetCurrentTrackingModel(trackingModelFilePath);
        }

        public void SetOptimizeForLowPowerDevices(bool optimize)
        {
            _FacePaint.SetOptimizeForLowPowerDevices(optimize);
        }

        // adds a makeup mask overlaid on individual images over
        public void AddFacePaintMask(String maskFilePath)
        {
            
            _FacePaint.AddMask(maskFilePath);
        }

        public void SetFacePaintMasks(List<string> maskFilePaths)
        {
            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(maskFilePaths);
            _FacePaint.SetMasks(jsonString);
        }

        public void ClearFacePaintMask()
        {
            _FacePaint.ClearMasks();
        }

        // adds a makeup mask overlaid on individual images over
        public void SetFacePaintMask(String maskFilePath)
        {
            // make sure to clean up buffer images when switching between masks.
            // this will make sure the correct image used to draw on temples is uploaded to 
            // the GPU.
            foreach(var ip in _InputFrameBuffer)
			{
                ip.BackgroundImage().Clear();
			}

            _FacePaint.ClearMasks();
            _FacePaint.AddMask(maskFilePath);
        }

        public void AddEffect(String effectName)
        {
            _FacePaint.AddEffect(effectName);
        }

		public void AddEffectWithSource(String vertexShader, String fragmentShader)
		{
            _FacePaint.AddEffectWithSource(vertexShader, fragmentShader);
		}

		public void AddEffectWithFile(String shaderFilePath)
		{
            _FacePaint.AddEffectWithFile(shaderFilePath);
		}

		public void SetLoadingAssetInBackground(Boolean backgroundLoading)
		{
            _FacePaint.SetLoadingAssetInBackground(backgroundLoading);
		}

		/// <summary>
		/// When extracting, every input frame's source image is set read-only, otherwise
		/// read-write. OnFrameAvailable then shows the source image instead of the painted one.
		/// </summary>
		public void SetExtractSourceImage(Boolean extractSourceImage)
		{
			_ExtractSourceImage = extractSourceImage;
			if (_ExtractSourceImage)
			{
                foreach (var ip in _InputFrameBuffer)
                {
                    ip.SourceImage().SetModifiability(IImage.Modifiability.ReadOnly);
                }
            }

			else 
			{
                foreach (var ip in _InputFrameBuffer)
                {
                    ip.SourceImage().SetModifiability(IImage.Modifiability.ReadWrite);
                }
            }
		}

		// Processes image file at path
		public void ProcessImageFile(String imagePath)
		{
            lock (_FrameLock)
            {
                _InputFrameBuffer[_InputFrameBufferIndex].SourceImage().SetFromImageFile(imagePath);

                // In throttle mode the slot is only queued, and the input thread advances the
                // index after processing it. While the slot waits, further samples overwrite it in
                // place, and the Contains check keeps it from being queued twice, so the newest
                // sample replaces the older one.
                if (_ThrottleInput)
                {
                    lock (_InputFrameQueue)
                    {
                        if (!_InputFrameQueue.Contains(_InputFrameBuffer[_InputFrameBufferIndex]))
                        {
                            _InputFrameQueue.Enqueue(_InputFrameBuffer[_InputFrameBufferIndex]);
                            _InputEvent.Set();
                        }
                    }
                }
                else // asynchronous processing
                {
                    // Without throttling every sample is processed at once and the index moves to
                    // the other slot. The next sample then goes into a different frame than the
                    // one just handed to Process.
                    _FacePaint.Process(_InputFrameBuffer[_InputFrameBufferIndex]);
                    _InputFrameBufferIndex = (_InputFrameBufferIndex + 1) % NUM_FRAMES_IN_BUFFER;
                }
            }
        }

        bool _ThrottleInput = false;

		/// <summary>
		/// Same flow as ProcessImageFile, except the source image is filled from a raw buffer of
		/// the given format and size with a top-left origin.
		/// </summary>
		public void ProcessVideoSample(IntPtr data, IImage.Format format, int width, int height)
		{
            lock (_FrameLock)
            {
                _InputFrameBuffer[_InputFrameBufferIndex].SourceImage().SetFromRawBuffer(data, format, width, height, IImage.Origin.TopLeft);

                if (_ThrottleInput)
                {
                    lock (_InputFrameQueue)
                    {
                        if (!_InputFrameQueue.Contains(_InputFrameBuffer[_InputFrameBufferIndex]))
                        {
                            _InputFrameQueue.Enqueue(_InputFrameBuffer[_InputFrameBufferIndex]);
                            _InputEvent.Set();
                        }
                    }
                }
                else // asynchronous processing
                {
                    _FacePaint.Process(_InputFrameBuffer[_InputFrameBufferIndex]);
                    _InputFrameBufferIndex = (_InputFrameBufferIndex + 1) % NUM_FRAMES_IN_BUFFER;
                }
            }
        }

        /* Calibrate triggers a calibration to occur for this Facepaint session.  A calibration allows the smooth experience for facepaint when it is being applied.  It identifies the face's 3d orientation and position for the end user and tells the SDK to use this in future processing.  If this is not done the app can appear jittery or jumpy. */

        public void Calibrate()
		{
            _FacePaint.Calibrate();
		}



        public bool GetThrottleInput()
		{
            return _ThrottleInput;
		}

		/// <summary>
		/// Turning throttling on starts the input thread if it is not running. Turning it off
		/// interrupts the thread and waits for it to exit.
		/// </summary>
		public void SetThrottleInput(bool throttleInput)
		{
            _ThrottleInput = throttleInput;
            if (_ThrottleInput)
            {
                if (!_InputThread.IsAlive)
                {
                    // A thread that has already run cannot be started again, so a fresh one
                    // replaces it.
                    if (_InputThread.ThreadState != ThreadState.Unstarted)
                    {
                        _InputThread = new Thread(new ThreadStart(InputThreadFunc));
                    }
                    _InputThread.Start();
                }
            }
            else if (_InputThread.IsAlive)
            {
                // Interrupt raises ThreadInterruptedException in the thread's WaitOne or Sleep,
                // which ends its loop. Join blocks until the thread has exited.
                _InputThread.Interrupt();
                _InputThread.Join();
            }
        }

        /// <summary>
        /// Size of the last non-empty output image, 0 until the first one arrives. Frames that are
        /// later discarded also update it.
        /// </summary>
        public int GetImageWidth()
        {
            return _ImageWidth;
        }

        public int GetImageHeight()
        {
            return _ImageHeight;
        }

        int _ImageWidth = 0;
        int _ImageHeight = 0;

        int _DiscardNumOfFrames = 0;
        object _DiscardNumOfFramesLock = new object();

        /// <summary>
        /// Marks the next NUM_FRAMES_IN_BUFFER output frames, two, to be dropped instead of passed
        /// to FrameAvailable.
        /// </summary>
        public void DiscardInputFrameBufferFrames()
		{
            lock(_DiscardNumOfFramesLock)
			{
                _DiscardNumOfFrames = NUM_FRAMES_IN_BUFFER;
            }
        }

        /// <summary>
        /// Runs from the native output callback. Nothing is fetched while FrameAvailable is unset.
        /// </summary>
        private void OnFrameAvailable()
        {
            if (FrameAvailable != null)
            {
                // Copies the latest native result into the shared _OutputFrame.
                _FacePaint.GetLatestOutput(_OutputFrame);

                IImage image = null;
                bool facePaintSucceeded = _OutputFrame.FacePaintSucceeded();
                // With extraction on, the unpainted source image is used and converted to BGRX8888
                // when it is in another format. Otherwise the painted image is used.
                if (_ExtractSourceImage)
                {
                    image = _OutputFrame.GetSourceImage();
                    if (image.GetFormat() != IImage.Format.BGRX8888)
                    {
                        image.ConvertColor(IImage.Format.BGRX8888);
                    }
                } else {
                    image = _OutputFrame.GetFacePaintImage();
                };

                // Returns before a frame is taken, so nothing is drawn from the pool for an empty
                // result.
                if (image.GetLength() == 0) {
                    // If FacePaint wasn't initialized yet image will be empty
                    return;
                }

                var frame = FacePaintFrame.get();
                frame.FacePaintSucceeded = facePaintSucceeded;
                frame.TimeStamp = _OutputFrame.GetTimeStamp();
                frame.ImageNumber = _OutputFrame.GetImageNumber();
                frame.VideoFps = _FacePaint.GetVideoFps();
                frame.OutputFps = _FacePaint.GetOutputFps();
                frame.ImageConversionFps = _FacePaint.GetImageConvNodeFps();
                frame.IntegralImageFps = _FacePaint.GetIntegralImageNodeFps();
                frame.FaceDetectionFps = _FacePaint.GetFaceDetectionNodeFps();
                frame.TrackingFps = _FacePaint.GetTrackingNodeFps();
                frame.PaintingFps = _FacePaint.GetPaintingNodeFps();
                frame.AnimationNodeFps = _FacePaint.GetAnimationNodeFps();
                // Assigning Image also copies its pixels into the frame's Android bitmap.
                frame.Image = image;
                

                _ImageWidth = image.GetWidth();
                _ImageHeight = image.GetHeight();

                IPointList points = _OutputFrame.GetPoints();
                IRect faceBox = _OutputFrame.GetFaceBox();
                //Save points to the FacePaintFrame
                frame.TrackingPoints = new List<PointF>(points.GetCount());
                // Each native point is copied into a managed PointF in the frame's new list.
                for (int i = 0; i < points.GetCount(); ++i)
                {
                    IPoint p = points.GetPoint(i);
                    PointF pf = new PointF(p.GetValueX(), p.GetValueY());
                    frame.TrackingPoints.Add(pf);
                }

                float left = faceBox.GetValueLeft();
                float top = faceBox.GetValueTop();
                float width = faceBox.GetValueWidth();
                float height = faceBox.GetValueHeight();
                frame.FaceBox = new RectangleF(left, top, width, height);

                long frameProcessTime = _OutputFrame.GetProcessingTime();
                frame.ProcessingTime = frameProcessTime;
                // Exponential average: with an average of 10000 and a sample of 20000, the new
                // value is 10000×0.2 + 20000×0.8 = 18000. Samples of 2000000 or more leave it
                // unchanged.
                if (frameProcessTime < MAX_PROCESSING_TIME)
                {
                    _FrameProcessTime = (long)(_FrameProcessTime * FRAME_PROCESSING_TIME_DAMPENING_FACTOR + frameProcessTime * (1-FRAME_PROCESSING_TIME_DAMPENING_FACTOR));
                }

                lock(_DiscardNumOfFramesLock)
				{
                    // A discarded frame is released unseen, so its image is disposed and the
                    // frame goes back to the pool.
                    if(_DiscardNumOfFrames>0)
					{
                        // Counts down the drops requested by DiscardInputFrameBufferFrames. The
                        // frame was fully built and still updated the average and image size
                        // before being dropped here.
                        _DiscardNumOfFrames--;
                        // We are flushing this frame buffer
                        frame.addRef();
                        frame.release();
                        return;
                    }
				}

                if (FrameAvailable != null)
                {
                    // The reference held across the call keeps the frame alive for the handler.
                    // Unless the handler took its own reference with addRef, the release after it
                    // returns disposes the image and pools the frame.
                    frame.addRef();
                    FrameAvailable(frame);
                    frame.release();
                }
            }
        }

        /// <summary>
        /// Called on the thread delivering the SDK's output callback. The frame stays valid only
        /// during the call unless the handler calls addRef.
        /// </summary>
        public System.Action<FacePaintFrame> FrameAvailable = null;

        /// <summary>
        /// Each nested callback class forwards native notifications to the matching public Action
        /// on its manager, and does nothing while that Action is null.
        /// </summary>
        protected class CalibrationCallback : ICalibrationCallback
        {
            FacePaintManager _FacePaintManager;
            public CalibrationCallback(FacePaintManager facePaintManager)
            {
                _FacePaintManager = facePaintManager;
			}

			public override void OnCalibrationReset()
			{
				if (_FacePaintManager.CalibrationReset != null)
				{
                    _FacePaintManager.CalibrationReset();
				}
			}

			public override void OnCalibrationStarted()
			{
				if (_FacePaintManager.CalibrationStarted != null)
				{
                    _FacePaintManager.CalibrationStarted();
				}
			}

			public override void OnCalibrationFinished()
			{
				if (_FacePaintManager.CalibrationFinished != null)
				{
                    _FacePaintManager.CalibrationFinished();
				}
			}
        }

        public Action CalibrationReset = null;
        public Action CalibrationStarted = null;
        public Action CalibrationFinished = null;

        protected class PreprocessingCallback : IPreprocessingCallback
        {
            FacePaintManager _FacePaintManager;
            public PreprocessingCallback(FacePaintManager facePaintManager)
            {
                _FacePaintManager = facePaintManager;
            }

			public override void OnPreprocessingStarted()
			{
                if (_FacePaintManager.PreprocessingStarted != null)
				{
                    _FacePaintManager.PreprocessingStarted();
				}
			}

			public override void OnPreprocessingFinished()
			{
                if (_FacePaintManager.PreprocessingFinished != null)
				{
                    _FacePaintManager.PreprocessingFinished();
				}
			}
        }

        public Action PreprocessingStarted = null;
        public Action PreprocessingFinished = null;

        protected class TriggerFireCallback : ITriggerFireCallback
        {
            FacePaintManager _FacePaintManager;
            public TriggerFireCallback(FacePaintManager facePaintManager)
            {
                _FacePaintManager = facePaintManager;
            }

			public override void OnTriggerFired(string triggerName)
			{
                if (_FacePaintManager.TriggerFired != null)
				{
                    _FacePaintManager.TriggerFired(triggerName);
				}
			}
        }

        protected class LoggingCallback : ILoggingCallback
        {
            FacePaintManager _FacePaintManager;
            public LoggingCallback(FacePaintManager facepaintManager)
            {
                _FacePaintManager = facepaintManager;
            }

			public override void LogInfo(string message)
			{
                if (_FacePaintManager.LogInfo != null)
				{
                    _FacePaintManager.LogInfo(message);
				}
			}

			public override void LogWarning(string message)
			{
                if (_FacePaintManager.LogWarning != null)
				{
                    _FacePaintManager.LogWarning(message);
				}
			}

			public override void LogError(string message)
			{
                if (_FacePaintManager.LogError != null)
				{
                    _FacePaintManager.LogError(message);
				}
			}
        }

        public Action<string> TriggerFired = null;

        public Action<string> LogInfo = null;
        public Action<string> LogWarning = null;
        public Action<string> LogError = null;

        protected class OutputCallback : IOutputCallback
        {
            FacePaintManager _FacePaintManager;
            public OutputCallback(FacePaintManager facePaintManager)
            {
                _FacePaintManager = facePaintManager;
            }

            public override void OnFrameAvailable()
            {
                _FacePaintManager.OnFrameAvailable();
            }
        }

        /// <summary>
        /// Kept in fields so the callback objects registered with the SDK stay referenced for as
        /// long as the manager does.
        /// </summary>
        protected CalibrationCallback _CalibrationCallback = null;
        protected PreprocessingCallback _PreprocessingCallback = null;
        protected TriggerFireCallback _TriggerFireCallback = null;
        protected LoggingCallback _LoggingCallback = null;
        protected OutputCallback _OutputCallback = null;

        Thread _InputThread = null;
        
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne and clears itself, so several Sets before the
        /// thread waits collapse into a single wake-up.
        /// </summary>
        AutoResetEvent _InputEvent = new AutoResetEvent(false);
        /// <summary>
        /// Smoothed processing time from output frames, read by the input thread for pacing. It
        /// starts at 0, so there is no sleep until a result arrives.
        /// </summary>
        long _FrameProcessTime = 0;

        /// <summary>
        /// Input thread loop: wait for a signal, take the oldest queued slot, process it under
        /// _FrameLock and advance the index, then sleep for the paced interval.
        /// </summary>
        void InputThreadFunc()
		{
            try
            {
                while (true)
                {
                    _InputEvent.WaitOne();

                    IInputFrameFacePaint input = null;
                    lock (_InputFrameQueue)
                    {
                        if (_InputFrameQueue.Count > 0)
                        {
                            input = _InputFrameQueue.Dequeue();
                        }
                    }

                    lock (_FrameLock)
                    {
                        _FacePaint.Process(input);
                        _InputFrameBufferIndex = (_InputFrameBufferIndex + 1) % NUM_FRAMES_IN_BUFFER;
                    }
                    
                    // Example: with _FrameProcessTime 18000, 18000 / 2.0 / 1000.0 = 9, so the
                    // thread sleeps 9 ms. Values under 2000 truncate to 0 and skip the sleep.
                    int sleepTime = (int)(_FrameProcessTime/ MAX_FRAMES_IN_PIPELINE / 1000.0);
                    if (sleepTime>0)
						Thread.Sleep(sleepTime);

                }
            }
            catch (ThreadInterruptedException)
			{
                // SetThrottleInput(false) interrupts the thread and ends it here. Any other
                // exception also ends the thread, after being passed to LogError.
                if (LogInfo!=null)
				{
                    LogInfo("Input thread stopped");
				}
			}
            catch (Exception ex)
            {
                if (LogError != null)
                {
                    LogError(ex.ToString());
                }
            }
        
        }


        



    }
}
