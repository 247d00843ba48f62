// Stand-in for Android's Android.Hardware.Camera (the old camera API, Mono.Android): a phone with a
// back and a front camera. After StartPreview the open camera films a synthetic NV21 picture (a
// moving pattern) at its preview size and frame rate, into the buffers the app queued, and hands
// each frame to the preview callback on the looper of the thread that opened it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.OS;

namespace Android.Hardware
{
	public enum CameraFacing
	{
		Back = 0,
		Front = 1,
	}

	public enum CameraError
	{
		Unknown = 1,
		ServerDied = 100,
	}

	public partial class Camera : Java.Lang.Object
	{
		/// <summary>Camera 0 looks back, camera 1 is the selfie camera; both sensors sit as on a portrait phone.</summary>
		static readonly CameraInfo[] _Devices = {
			new CameraInfo { Facing = CameraFacing.Back, Orientation = 90 },
			new CameraInfo { Facing = CameraFacing.Front, Orientation = 270 },
		};
		static readonly Camera[] _Opened = new Camera[_Devices.Length];
		static readonly object _DevicesLock = new object();

		readonly int _Id;
		readonly Looper _EventLooper;
		readonly object _Lock = new object();
		readonly Dictionary<string, string> _Parameters;
		readonly Queue<byte[]> _Buffers = new Queue<byte[]>();
		IPreviewCallback _PreviewCallback;
		IErrorCallback _ErrorCallback;
		SurfaceTexture _PreviewTexture;
		System.Threading.Thread _FrameThread;
		bool _Previewing;
		bool _Released;

		Camera(int id, Looper eventLooper)
		{
			_Id = id;
			_EventLooper = eventLooper;
			_Parameters = Parameters.Defaults();
		}

		public static int NumberOfCameras
		{
			get { return _Devices.Length; }
		}

		public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
		{
			if (cameraId < 0 || cameraId >= _Devices.Length)
				throw new Java.Lang.RuntimeException("Unknown camera ID");
			cameraInfo.Facing = _Devices[cameraId].Facing;
			cameraInfo.Orientation = _Devices[cameraId].Orientation;
		}

		/// <summary>Callbacks go to the opening thread's looper, or the main looper when it has none.</summary>
		public static Camera Open(int cameraId)
		{
			lock (_DevicesLock) {
				if (cameraId < 0 || cameraId >= _Devices.Length)
					throw new Java.Lang.RuntimeException("Unknown camera ID");
				if (_Opened[cameraId] != null)
					throw new Java.Lang.RuntimeException("Fail to connect to camera service");
				var camera = new Camera(cameraId, Looper.MyLooper() ?? Looper.MainLooper);
				_Opened[cameraId] = camera;
				return camera;
			}
		}

		public Parameters GetParameters()
		{
			lock (_Lock) {
				CheckOpen();
				return new Parameters(new Dictionary<string, string>(_Parameters));
			}
		}

		/// <summary>Takes the settings; a preview size or fps range the camera lacks is refused.</summary>
		public void SetParameters(Parameters parameters)
		{
			lock (_Lock) {
				CheckOpen();
				var size = parameters.PreviewSize;
				if (!parameters.SupportedPreviewSizes.Any(s => s.Width == size.Width && s.Height == size.Height))
					throw new Java.Lang.RuntimeException("setParameters failed");
				var fps = new int[2];
				parameters.GetPreviewFpsRange(fps);
				if (!parameters.SupportedPreviewFpsRange.Any(r => r[0] == fps[0] && r[1] == fps[1]))
					throw new Java.Lang.RuntimeException("setParameters failed");
				if (_Previewing && parameters.Get("preview-size") != _Parameters["preview-size"])
					throw new Java.Lang.RuntimeException("setParameters failed");
				foreach (var pair in parameters.Values)
					_Parameters[pair.Key] = pair.Value;
			}
		}

		public void SetPreviewTexture(SurfaceTexture surfaceTexture)
		{
			lock (_Lock) {
				CheckOpen();
				_PreviewTexture = surfaceTexture;
			}
		}

		public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder)
		{
			lock (_Lock) {
				CheckOpen();
				_PreviewTexture = null;
			}
		}

		public void SetErrorCallback(IErrorCallback cb)
		{
			lock (_Lock)
				_ErrorCallback = cb;
		}

		/// <summary>Frames go only into buffers queued with AddCallbackBuffer; with none free, a frame is dropped.</summary>
		public void SetPreviewCallbackWithBuffer(IPreviewCallback cb)
		{
			lock (_Lock)
				_PreviewCallback = cb;
		}

		/// <summary>Queues a buffer to be filled with a frame; one too small for a frame is dropped.</summary>
		public void AddCallbackBuffer(byte[] callbackBuffer)
		{
			lock (_Lock) {
				if (_Released || callbackBuffer == null)
					return;
				_Buffers.Enqueue(callbackBuffer);
			}
		}

		/// <summary>Focuses at once (the stand-in's lens is fixed) and reports success on the event looper.</summary>
		public void AutoFocus(IAutoFocusCallback cb)
		{
			lock (_Lock) {
				CheckOpen();
				if (cb != null)
					new Handler(_EventLooper).Post(() => cb.OnAutoFocus(true, this));
			}
		}

		/// <summary>Starts filming; without a preview texture no frames come, as on a phone.</summary>
		public void StartPreview()
		{
			lock (_Lock) {
				CheckOpen();
				if (_Previewing)
					return;
				_Previewing = true;
				if (_PreviewTexture == null)
					return;
				_FrameThread = new System.Threading.Thread(Film);
				_FrameThread.Name = "Camera" + _Id;
				_FrameThread.IsBackground = true;
				_FrameThread.Start();
			}
		}

		public void StopPreview()
		{
			System.Threading.Thread thread;
			lock (_Lock) {
				_Previewing = false;
				thread = _FrameThread;
				_FrameThread = null;
				Monitor.PulseAll(_Lock);
			}
			if (thread != null && thread != System.Threading.Thread.CurrentThread)
				thread.Join();
		}

		/// <summary>Gives the camera back; the queued buffers are dropped.</summary>
		public void Release()
		{
			StopPreview();
			lock (_Lock) {
				_Released = true;
				_Buffers.Clear();
				_PreviewCallback = null;
				_ErrorCallback = null;
			}
			lock (_DevicesLock) {
				if (_Opened[_Id] == this)
					_Opened[_Id] = null;
			}
		}

		void CheckOpen()
		{
			if (_Released)
				throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called");
		}

		/// <summary>The frame loop: one frame per period at the top of the preview fps range.</summary>
		void Film()
		{
			long frameNumber = 0;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (true) {
				int width, height, fps;
				byte[] buffer = null;
				IPreviewCallback callback;
				lock (_Lock) {
					if (!_Previewing)
						return;
					var size = Parameters.ParseSize(_Parameters["preview-size"]);
					width = size.Width;
					height = size.Height;
					fps = Math.Max(1, Parameters.ParseRange(_Parameters["preview-fps-range"])[1] / 1000);
					callback = _PreviewCallback;
					int frameBytes = width * height * 3 / 2;
					while (_Buffers.Count > 0 && buffer == null) {
						var next = _Buffers.Dequeue();
						if (next.Length >= frameBytes)
							buffer = next;
					}
				}
				if (buffer != null && callback != null) {
					Paint(buffer, width, height, frameNumber, _Devices[_Id].Facing);
					var frame = buffer;
					new Handler(_EventLooper).Post(() => {
						if (!_Released)
							callback.OnPreviewFrame(frame, this);
					});
				} else if (buffer != null) {
					lock (_Lock)
						_Buffers.Enqueue(buffer);
				}
				frameNumber++;
				long due = frameNumber * 1000 / fps;
				lock (_Lock) {
					long wait = due - clock.ElapsedMilliseconds;
					if (_Previewing && wait > 0)
						Monitor.Wait(_Lock, (int)wait);
				}
			}
		}

		/// <summary>
		/// The synthetic picture, NV21: luma bars that slide sideways with time and a bright square
		/// that crosses the picture, over a tint that tells the back camera (blue) from the front (red).
		/// </summary>
		static void Paint(byte[] frame, int width, int height, long frameNumber, CameraFacing facing)
		{
			int shift = (int)(frameNumber * 4);
			int square = Math.Max(8, Math.Min(width, height) / 6);
			int sx = (int)((frameNumber * 6) % Math.Max(1, width - square));
			int sy = (height - square) / 2;
			for (int y = 0; y < height; y++) {
				int row = y * width;
				bool inSquareRow = y >= sy && y < sy + square;
				for (int x = 0; x < width; x++) {
					byte luma = (byte)(64 + (((x + shift) / 32) % 2) * 64 + y * 64 / height);
					if (inSquareRow && x >= sx && x < sx + square)
						luma = 235;
					frame[row + x] = luma;
				}
			}
			byte v = facing == CameraFacing.Front ? (byte)170 : (byte)110;
			byte u = facing == CameraFacing.Front ? (byte)110 : (byte)170;
			int chroma = width * height;
			int chromaEnd = chroma + (width / 2) * (height / 2) * 2;
			for (int i = chroma; i + 1 < chromaEnd; i += 2) {
				frame[i] = v;
				frame[i + 1] = u;
			}
		}

		public partial class CameraInfo : Java.Lang.Object
		{
			public CameraFacing Facing { get; set; }
			public int Orientation { get; set; }
		}

		public partial class Size : Java.Lang.Object
		{
			public Size(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial interface IPreviewCallback : Android.Runtime.IJavaObject
		{
			void OnPreviewFrame(byte[] data, Camera camera);
		}

		public partial interface IErrorCallback : Android.Runtime.IJavaObject
		{
			void OnError(CameraError error, Camera camera);
		}

		public partial interface IAutoFocusCallback : Android.Runtime.IJavaObject
		{
			void OnAutoFocus(bool success, Camera camera);
		}

		/// <summary>The camera's settings as Android keeps them: string keys and values ("preview-size"="640x480").</summary>
		public partial class Parameters : Java.Lang.Object
		{
			internal readonly Dictionary<string, string> Values;

			internal Parameters(Dictionary<string, string> values)
			{
				Values = values;
			}

			internal static Dictionary<string, string> Defaults()
			{
				return new Dictionary<string, string> {
					{ "preview-size", "1280x720" },
					{ "preview-size-values", "1280x720,640x480,352x288,320x240" },
					{ "video-size-values", "1280x720,640x480,352x288,320x240" },
					{ "preview-format", "yuv420sp" },
					{ "preview-format-values", "yuv420sp" },
					{ "preview-fps-range", "15000,30000" },
					{ "preview-fps-range-values", "(15000,15000),(15000,30000),(30000,30000)" },
					{ "whitebalance", "auto" },
					{ "whitebalance-values", "auto,incandescent,fluorescent,daylight,cloudy-daylight" },
					{ "iso", "auto" },
					{ "iso-values", "auto,100,200,400,800" },
					{ "recording-hint", "false" },
				};
			}

			internal static Size ParseSize(string value)
			{
				var parts = value.Split('x');
				return new Size(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
			}

			internal static int[] ParseRange(string value)
			{
				var parts = value.Trim('(', ')').Split(',');
				return new[] { int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture) };
			}

			static IList<Size> ParseSizes(string value)
			{
				return value == null ? null : value.Split(',').Select(ParseSize).ToList();
			}

			public string Get(string key)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : null;
			}

			public void Set(string key, string value)
			{
				Values[key] = value;
			}

			/// <summary>All settings as "key=value;key=value".</summary>
			public string Flatten()
			{
				var text = new StringBuilder();
				foreach (var pair in Values) {
					if (text.Length > 0)
						text.Append(';');
					text.Append(pair.Key).Append('=').Append(pair.Value);
				}
				return text.ToString();
			}

			public Size PreviewSize
			{
				get { return ParseSize(Values["preview-size"]); }
			}

			public void SetPreviewSize(int width, int height)
			{
				Values["preview-size"] = width.ToString(CultureInfo.InvariantCulture) + "x" + height.ToString(CultureInfo.InvariantCulture);
			}

			public ImageFormatType PreviewFormat
			{
				get { return Values["preview-format"] == "yuv420sp" ? ImageFormatType.Nv21 : ImageFormatType.Unknown; }
			}

			public IList<Size> SupportedPreviewSizes
			{
				get { return ParseSizes(Get("preview-size-values")); }
			}

			public IList<Size> SupportedVideoSizes
			{
				get { return ParseSizes(Get("video-size-values")); }
			}

			public IList<int[]> SupportedPreviewFpsRange
			{
				get { return Values["preview-fps-range-values"].Split("),(").Select(ParseRange).ToList(); }
			}

			public void SetPreviewFpsRange(int min, int max)
			{
				Values["preview-fps-range"] = min.ToString(CultureInfo.InvariantCulture) + "," + max.ToString(CultureInfo.InvariantCulture);
			}

			/// <summary>Writes the current range into range[0] (min) and range[1] (max), in thousandths of a frame.</summary>
			public void GetPreviewFpsRange(int[] range)
			{
				var current = ParseRange(Values["preview-fps-range"]);
				range[0] = current[0];
				range[1] = current[1];
			}

			public void SetRecordingHint(bool hint)
			{
				Values["recording-hint"] = hint ? "true" : "false";
			}

			public string WhiteBalance
			{
				get { return Get("whitebalance"); }
				set { Values["whitebalance"] = value; }
			}

			public IList<string> SupportedWhiteBalance
			{
				get { return Values["whitebalance-values"].Split(',').ToList(); }
			}
		}
	}
}
