/*
 * Records video and takes still snapshots from frames and audio samples that callers feed through
 * OnVideoSampleAvailable and OnAudioSampleAvailable. StartRecording picks a MediaCodec recorder or
 * a native fallback and opens the temp video file. Each later frame is optionally watermarked and
 * passed to that recorder under _WriteMutex, which StopRecording and CancelRecording also take, so
 * a write never overlaps finalisation. TakeSnapshot raises a flag, the next frame callback copies
 * its image into a Bitmap and signals _CaptureEvent, and the waiting task then writes that Bitmap
 * as a JPEG. RecordingStarted, RecordingFinished and RecordingFailed report the recorder's
 * outcome.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Android.Content.Res;
using Android.Graphics;

using SelreBex.FacePaintSDKXamarin;

using Serilog;

namespace SelreBex.RecordManagerXamarin
{
    public class RecordingManager
    {
        private static string TAG = "RecordingManager";

        protected const string TMP_FILENAME = "Temp";

        /// <summary>
        /// 524288 bits per second is 512 × 1024. The constructor always uses this value for
        /// _VideoBitRate, not a caller-supplied one.
        /// </summary>
        protected const int VIDEO_BITRATE = 524288;
        protected const int AUDIO_SAMPLERATE = 22050;
        protected const int AUDIO_CHANNELS = 1;
        protected const int AUDIO_BITRATE = 64000;

        protected const float SNAPSHOT_QUALITY = 0.75f;
        /// <summary>
        /// Only the native fallback recorder receives this value.
        /// </summary>
        protected const int VIDEO_QUALITY = 11;
        public const string VIDEO_FORMAT = "mp4";
        public const string IMAGE_FORMAT = "jpg";

        private RecordingMode _RecordingMode = RecordingMode.None;
        private IVideoRecorder _VideoRecorder = null;

        /// <summary>
        /// These flags are set by the public methods and read in the frame callback, which may run
        /// on another thread.
        /// </summary>
        private volatile bool _IsRecording = false;
		private volatile bool _IsSnapshotting = false;
		/// <summary>
		/// Holds the Bitmap from the latest snapshot. It is recycled and replaced when the next
		/// snapshot is taken, so a reference returned by GetLastSnapshot stays valid only until
		/// then.
		/// </summary>
		private object _LastSnapshot = null;
        /// <summary>
        /// Set by StartRecording so that the first written frame supplies the recorder's start
        /// timestamp.
        /// </summary>
        private bool _FirstFrame = false;

        private string _VideoPath = null;
        private string _PhotoPath = null;
        private string _PredefinedAudioPath = null;

        private int _Width = 0;
        private int _Height = 0;

        private int _WatermarkWidth = 0;
        private int _WatermarkHeight = 0;
        private object _WatermarkObject = null;
        /// <summary>
        /// _Watermark holds the watermark pixels at 4 bytes each. _WatermarkedFrame is a
        /// frame-sized scratch buffer, allocated on the first watermarked frame and reused after
        /// that.
        /// </summary>
        private byte[] _Watermark = null;
        private byte[] _WatermarkedFrame = null;

        private int _VideoBitRate = 0;
        private int _AudioSampleRate = 0;
        private int _AudioChannels = 0;
        private int _AudioBitRate = 0;

		public Action RecordingStarted = null;
		public Action RecordingFinished = null;
		public Action RecordingFailed = null;
        /// <summary>
        /// The constructor points these at the private handlers; frames and audio samples enter the
        /// class only through them.
        /// </summary>
        public Action<FacePaintFrame> OnVideoSampleAvailable = null;
        public Action<object> OnAudioSampleAvailable = null;


        /// <summary>
        /// The native side blends the watermark into the 4-byte-per-pixel image buffer, and that
        /// same buffer is then written to the recorder.
        /// </summary>
        [DllImport("FacePaintSDK", EntryPoint = "addWatermarkNative")]
        private static extern void AddWatermarkNative(IntPtr image, IntPtr watermark, int imageWidth, int imageHeight, int watermarkWidth, int watermarkHeight);

        private object _WriteMutex;
        /// <summary>
        /// This is an auto-reset event, so each Set releases one WaitForCapture and then closes
        /// again.
        /// </summary>
        private AutoResetEvent _CaptureEvent;

        /// <summary>
        /// The watermark bitmap's pixels are copied once, as the native blend reads them for every
        /// frame. Recordings and snapshots go to fixed temporary files, replaced each time.
        /// </summary>
        public RecordingManager(int width, int height, string appName, object watermark, int maxVideoDataBytes,
                                int audioSampleRate, int audioChannels, int audioBitRate)
        {
            _Width = width;
            _Height = height;
            _VideoBitRate = VIDEO_BITRATE;
            _AudioSampleRate = audioSampleRate;
            _AudioChannels = audioChannels;
            _AudioBitRate = audioBitRate;

            // A watermark that is not an Android Bitmap, including null, leaves every watermark
            // field empty, so frames and saved images are written unmarked.
            Bitmap watermarkBitmap = watermark as Bitmap;
            if (watermarkBitmap != null)
            {
                _WatermarkObject = watermarkBitmap;
                _WatermarkWidth = watermarkBitmap.Width;
                _WatermarkHeight = watermarkBitmap.Height;
                // For example, a 200 × 100 watermark needs 200 × 100 × 4 = 80,000 bytes.
                _Watermark = new byte[_WatermarkWidth * _WatermarkHeight * 4];
                using (var buffer = Java.Nio.ByteBuffer.Allocate(_Watermark.Length))
                {
                    watermarkBitmap.CopyPixelsToBuffer(buffer);
                    // CopyPixelsToBuffer advances the buffer position, so Rewind is needed before
                    // Get can read the bytes from the start.
                    buffer.Rewind();
                    buffer.Get(_Watermark);
                }
            }

            // Both outputs share the base name: Temp.mp4 and Temp.jpg in the cache directory. Each
            // new recording or snapshot overwrites its file.
            string tempDir = SelreBex.MiscUtilsXamarin.FileSystemUtils.GetCacheDir();
            _VideoPath = System.IO.Path.Combine(tempDir, TMP_FILENAME + "." + VIDEO_FORMAT);
            _PhotoPath = System.IO.Path.Combine(tempDir, TMP_FILENAME + "." + IMAGE_FORMAT);

            _WriteMutex = new object();
            _CaptureEvent = new AutoResetEvent(false);

            OnVideoSampleAvailable = VideoSampleAvailable;
            OnAudioSampleAvailable = AudioSampleAvailable;
        }

        public RecordingMode RecordingMode
        {
            get { return _RecordingMode; }
        }

        public void StartRecording()
        {
            // The MediaCodec recorder is used when a hardware encoder exists. With a predefined
            // audio path it takes its audio from that source, otherwise from the given rate,
            // channels and bitrate. The fallback recorder always gets the microphone settings plus
            // VIDEO_QUALITY.
            if (VideoRecorder_MediaCodec.IsHardwareCodecSupported()) {
                if (_PredefinedAudioPath != null) {
                    _VideoRecorder = new VideoRecorder_MediaCodec(_Width, _Height, _VideoBitRate, _AudioBitRate, _PredefinedAudioPath);
                } else {
                    _VideoRecorder = new VideoRecorder_MediaCodec(_Width, _Height, _VideoBitRate, _AudioSampleRate, _AudioChannels, _AudioBitRate);
                }
            } else {
                _VideoRecorder = new VideoRecorder(_Width, _Height, _VideoBitRate, VIDEO_QUALITY, _AudioSampleRate, _AudioChannels, _AudioBitRate);
            }
            // On success the mode becomes Video and the next frame starts the recorder. On failure
            // only RecordingFailed is raised.
            if (_VideoRecorder.SetupRecording(_VideoPath))
            {
                _RecordingMode = RecordingMode.Video;
                _FirstFrame = true;
                _IsRecording = true;
            }
            else if (RecordingFailed != null)
            {
                RecordingFailed();
            }
        }

        public void StopRecording()
        {
            if (_IsRecording)
            {
                // The flag is cleared before the lock is taken, so a frame callback that gets the
                // lock next sees false and writes nothing after finalisation.
                _IsRecording = false;
                lock (_WriteMutex)
                {
                    // The native recorder invokes this callback synchronously, so it can run while
                    // the lock is still held. It raises RecordingFinished on success and
                    // RecordingFailed otherwise.
                    _VideoRecorder.FinishRecording((succeed) => {
                        if (succeed) {
                            if (RecordingFinished != null) {
                                RecordingFinished();
                            }
                        } else {
                            if (RecordingFailed != null) {
                                RecordingFailed();
                            }
                        }
                    });
                }
            }
        }

        public void CancelRecording()
        {
            if (_IsRecording)
            {
                // Same ordering as StopRecording, but no finish or failure event is raised.
                _IsRecording = false;
                lock (_WriteMutex)
                {
                    _VideoRecorder.CancelRecording();
                }
            }
        }

        public async Task<bool> TakeSnapshot()
        {
            bool ret = false;
            try {
                 // Switching the mode makes GetRecordPath return the photo path, even while a
                 // video recording is running.
                 _RecordingMode = RecordingMode.Snapshot;
				_IsSnapshotting = true;
				// WaitOne has no timeout, so this await completes only after a frame callback has
				// copied a frame and set _CaptureEvent. If no frames arrive, it never completes.
				await Task.Factory.StartNew(WaitForCapture);
                Bitmap image = _LastSnapshot as Bitmap;
                // Returns true only when the JPEG was written. Exceptions are logged, clear the
                // pending flag and give false.
                bool succeed = ScaleAndSaveImage(image);
                if (succeed) {
                    ret = true;
                }
            } catch (Exception e) {
                Log.ForContext("TAG", TAG, false).Error(e, string.Empty);
                _IsSnapshotting = false;
            }
            return ret;
        }

        public object GetLastSnapshot()
        {
            return _LastSnapshot;
        }

        public bool CreateWatermarkedImage(object snapshot, string filePath)
        {
            // A snapshot that is not a Bitmap arrives as null and makes AddWatermarkToImage throw
            // inside its try block, so the result is false.
            var image = snapshot as Bitmap;
            return AddWatermarkToImage(image, filePath);
        }

        public string GetRecordPath()
        {
            string path = null;
            // Returns null while the mode is still None, that is, until a recording starts
            // successfully or a snapshot is requested.
            if (_RecordingMode == RecordingMode.Video) {
                path = _VideoPath;
            } else if (_RecordingMode == RecordingMode.Snapshot) {
                path = _PhotoPath;
            }
            return path;
        }

        private void VideoSampleAvailable(FacePaintFrame frame)
        {
            // addRef and the closing release keep the frame alive for the whole method, including
            // the snapshot copy made outside the lock.
            frame.addRef();
            lock (_WriteMutex)
            {
                if (_IsRecording)
                {
                    // The first frame after StartRecording sets the recorder's start time and
                    // raises RecordingStarted before that same frame is written.
                    if (_FirstFrame)
                    {
                        _FirstFrame = false;
                        _VideoRecorder.StartRecording(frame.TimeStamp);
                        if (RecordingStarted != null)
                        {
                            RecordingStarted();
                        }
                    }

                    if (_WatermarkObject != null)
                    {
                        if (_WatermarkedFrame == null)
                        {
                            // Allocated once at frame size, for example 640 × 480 × 4 = 1,228,800
                            // bytes, and then reused. This assumes every frame has the
                            // constructor's width and height.
                            _WatermarkedFrame = new byte[_Width * _Height * 4];
                        }

                        unsafe {
                            // fixed pins the managed arrays so the native copy and blend can use
                            // raw pointers without the GC moving the memory.
                            fixed (byte* m = _WatermarkedFrame) {
                                IntPtr watermarkedFramePtr = (IntPtr)m;
                            
                                try
                                {
                                    // The blend works on this copy, so the frame's own image,
                                    // which the snapshot code below also uses, stays unmarked.
                                    frame.Image.GetBufferCopy(watermarkedFramePtr);

                                    fixed(byte* p = _Watermark) {
                                        IntPtr watermarkPtr = (IntPtr)p;
                                        AddWatermark(watermarkedFramePtr, watermarkPtr);
                                        _VideoRecorder.WriteVideoSampleBuffer(watermarkedFramePtr, frame.TimeStamp);
                                    }
                                    
                                }
                                catch (Exception e)
                                {
                                    // An exception here skips writing only this frame; the
                                    // recording continues.
                                    Log.ForContext("TAG", TAG, false).Error(e, "Error creating watermarked image");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a watermark, the frame's own buffer goes straight to the
                        // recorder without a copy.
                        _VideoRecorder.WriteVideoSampleBuffer(frame.ImageBuffer, frame.TimeStamp);
                    }
                }
            }
                
            // Runs whether or not a recording is active. It sits outside the lock, so a snapshot
            // never waits on a video write.
            if (_IsSnapshotting)
            {
                _IsSnapshotting = false;
				// The previous snapshot's pixels are released before the field is replaced.
				if (_LastSnapshot != null) {
					(_LastSnapshot as Bitmap).Recycle();
					(_LastSnapshot as Bitmap).Dispose();
				}
                _LastSnapshot = Bitmap.CreateBitmap(frame.NativeImage);
                // Wakes the TakeSnapshot task that is blocked in WaitForCapture.
                _CaptureEvent.Set();
            }
            frame.release();
        }

        private void AudioSampleAvailable(object sample)
        {
            lock (_WriteMutex)
            {
                if (_IsRecording)
                {
                    // Samples are forwarded with a count of 0, only while recording and under the
                    // same lock as the video writes.
                    _VideoRecorder.WriteAudioSampleBuffer(sample, 0);
                }
            }
        }

        #region Private Function

        private void WaitForCapture()
        {
            // This blocks the thread-pool thread started by Task.Factory.StartNew, not the caller
            // of TakeSnapshot.
            _CaptureEvent.WaitOne();
        }

        private bool ScaleAndSaveImage(Bitmap image)
        {
            try
            {
                // Deleting a missing file does not throw, so the first snapshot also takes this
                // path.
                System.IO.File.Delete(_PhotoPath);

                using (System.IO.Stream stream = System.IO.File.Open(_PhotoPath, System.IO.FileMode.Create))
                {
                    // Writes a JPEG at quality 75 and returns Compress's result. If any step
                    // throws, for example on a null bitmap, the method returns false.
                    return image.Compress(Bitmap.CompressFormat.Jpeg, 75, stream);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.ForContext("TAG", TAG, false).Error(e, "Error saving scaled image");
            }
            return false;
        }

        private bool AddWatermarkToImage(Bitmap image, string imagePath)
        {
            try
            {
                // Copy makes a mutable Argb8888 bitmap, so a Canvas can draw on it while the
                // caller's image stays unchanged.
                var bitmap = image.Copy(Bitmap.Config.Argb8888, true);
                if (_WatermarkObject != null)
                {
                    Canvas canvas = new Canvas(bitmap);
                    Matrix matrix = new Matrix();
                    // Translating by the size difference places the watermark flush with the
                    // bottom-right corner. For a 1280 × 720 image and a 200 × 100 watermark, it is
                    // drawn at (1080, 620).
                    matrix.SetTranslate(bitmap.Width - _WatermarkWidth, bitmap.Height - _WatermarkHeight);

                    canvas.DrawBitmap((Bitmap) _WatermarkObject, matrix, null);
                }

                System.IO.File.Delete(imagePath);

                using (System.IO.Stream stream = System.IO.File.Open(imagePath, System.IO.FileMode.Create))
                {
                    bool succeed = bitmap.Compress(Bitmap.CompressFormat.Jpeg, 75, stream);
                    // The copy's pixels are given back at once.
                    bitmap.Recycle();
                    bitmap.Dispose();
                    return succeed;
                }
            }
            catch (Exception e)
            {
                Serilog.Log.ForContext("TAG", TAG, false).Error(e, "Error while watermarking image");
            }
            return false;
        }

        /// <summary>
        /// Passes the constructor's frame and watermark sizes, which the native blend needs in
        /// order to address both buffers. The sizes are logged for every watermarked frame.
        /// </summary>
        private void AddWatermark(IntPtr image, IntPtr watermark)
        {
            Log.ForContext("TAG", TAG, false).Information("AddWatermark: w:{0}, h:{1}, w2:{2}, h2:{3}", _Width, _Height, _WatermarkWidth, _WatermarkHeight);
            AddWatermarkNative(image, watermark, _Width, _Height, _WatermarkWidth, _WatermarkHeight);
        }

        #endregion
    }
}
