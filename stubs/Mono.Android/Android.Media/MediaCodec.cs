// Stand-in for Android's Android.Media.MediaCodec, MediaCodecInfo and MediaCodecList (Mono.Android).
// The phone's codecs compress nothing: an encoder hands on each input buffer's bytes as one output
// sample, and says so in its output format (video/raw: the YUV 4:2:0 frames in the colour format it
// was configured with; audio/raw: 16-bit PCM). A decoder of raw audio hands its samples on likewise.
// Queued input is copied out at once, so an input buffer is always free again; the output format
// change comes before the first output, once the first input is queued; an end-of-stream input
// comes out as an output flagged EndOfStream.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Java.Nio;

namespace Android.Media
{
	public partial class MediaCodecInfo : Java.Lang.Object
	{
		readonly string[] _Types;
		readonly int[] _ColorFormats;

		internal MediaCodecInfo(string name, bool isEncoder, string[] types, int[] colorFormats)
		{
			Name = name;
			IsEncoder = isEncoder;
			_Types = types;
			_ColorFormats = colorFormats;
		}

		public string Name { get; private set; }

		public bool IsEncoder { get; private set; }

		public string[] GetSupportedTypes()
		{
			return (string[])_Types.Clone();
		}

		public CodecCapabilities GetCapabilitiesForType(string type)
		{
			if (!_Types.Contains(type))
				throw new Java.Lang.IllegalArgumentException("codec does not support type");
			return new CodecCapabilities(type.StartsWith("video/") ? _ColorFormats : new int[0]);
		}

		internal bool Supports(string type)
		{
			return _Types.Contains(type);
		}

		public partial class CodecCapabilities : Java.Lang.Object
		{
			internal CodecCapabilities(int[] colorFormats)
			{
				ColorFormats = colorFormats.ToList();
			}

			public IList<int> ColorFormats { get; private set; }
		}
	}

	public static partial class MediaCodecList
	{
		/// <summary>The phone's codecs, first choice first.</summary>
		static readonly MediaCodecInfo[] _Codecs = {
			new MediaCodecInfo("OMX.standin.video.encoder", true, new[] { "video/avc", "video/mp4v-es", "video/3gpp" },
				new[] { (int)MediaCodecCapabilities.Formatyuv420semiplanar, (int)MediaCodecCapabilities.Formatyuv420planar }),
			new MediaCodecInfo("OMX.standin.audio.encoder", true, new[] { "audio/mp4a-latm" }, new int[0]),
			new MediaCodecInfo("OMX.standin.raw.decoder", false, new[] { MediaFormat.MimetypeAudioRaw }, new int[0]),
		};

		/// <summary>
		/// The list always holds these same three codecs, while on a phone the list depends on the
		/// device.
		/// </summary>
		public static int CodecCount
		{
			get { return _Codecs.Length; }
		}

		public static MediaCodecInfo GetCodecInfoAt(int index)
		{
			if (index < 0 || index >= _Codecs.Length)
				throw new Java.Lang.IllegalArgumentException("index " + index);
			return _Codecs[index];
		}

		internal static MediaCodecInfo Find(string type, bool encoder)
		{
			return _Codecs.FirstOrDefault(c => c.IsEncoder == encoder && c.Supports(type));
		}
	}

	public partial class MediaCodec : Java.Lang.Object
	{
		const int BufferCount = 4;

		enum CodecState { Uninitialized, Configured, Executing, Released }

		sealed class Output
		{
			public byte[] Data;
			public long PresentationTimeUs;
			public MediaCodecBufferFlags Flags;
			public bool FormatChange;
		}

		readonly object _Lock = new object();
		readonly MediaCodecInfo _Info;
		readonly bool _Encoder;
		CodecState _State = CodecState.Uninitialized;
		MediaFormat _OutputFormat;
		ByteBuffer[] _InputBuffers = new ByteBuffer[0];
		ByteBuffer[] _OutputBuffers = new ByteBuffer[0];
		bool[] _InputFree = new bool[0];
		bool[] _OutputFree = new bool[0];
		readonly Queue<Output> _Pending = new Queue<Output>();
		bool _AnyInput;
		bool _InputEnded;

		MediaCodec(MediaCodecInfo info, bool encoder)
		{
			_Info = info;
			_Encoder = encoder;
		}

		public static MediaCodec CreateEncoderByType(string type)
		{
			var info = MediaCodecList.Find(type, true);
			if (info == null)
				throw new Java.IO.IOException("Failed to create an encoder for " + type);
			return new MediaCodec(info, true);
		}

		public static MediaCodec CreateDecoderByType(string type)
		{
			var info = MediaCodecList.Find(type, false);
			if (info == null)
				throw new Java.IO.IOException("Failed to create a decoder for " + type);
			return new MediaCodec(info, false);
		}

		public string Name
		{
			get { return _Info.Name; }
		}

		public MediaCodecInfo CodecInfo
		{
			get { return _Info; }
		}

		/// <summary>
		/// Takes the stream's description. A video encoder needs a colour format it lists; an audio
		/// encoder takes 16-bit PCM at the format's rate and channel count.
		/// </summary>
		public void Configure(MediaFormat format, Android.Views.Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
		{
			lock (_Lock) {
				if (_State != CodecState.Uninitialized)
					throw new Java.Lang.IllegalStateException("configure in state " + _State);
				if (_Encoder != ((flags & MediaCodecConfigFlags.Encode) != 0))
					throw new Java.Lang.IllegalArgumentException("configure flags do not match the codec");
				string mime = format.GetString(MediaFormat.KeyMime);
				int capacity;
				if (mime != null && mime.StartsWith("video/")) {
					int color = format.GetInteger(MediaFormat.KeyColorFormat);
					if (!_Info.GetCapabilitiesForType(mime).ColorFormats.Contains(color))
						throw new Java.Lang.IllegalArgumentException("unsupported color format " + color);
					int width = format.GetInteger(MediaFormat.KeyWidth);
					int height = format.GetInteger(MediaFormat.KeyHeight);
					capacity = width * height * 3 / 2;
					_OutputFormat = MediaFormat.CreateVideoFormat(MediaFormat.MimetypeVideoRaw, width, height);
					_OutputFormat.SetInteger(MediaFormat.KeyColorFormat, color);
					_OutputFormat.SetInteger(MediaFormat.KeyFrameRate, format.GetInteger(MediaFormat.KeyFrameRate, 30));
				} else {
					int rate = format.GetInteger(MediaFormat.KeySampleRate);
					int channels = format.GetInteger(MediaFormat.KeyChannelCount);
					capacity = format.GetInteger(MediaFormat.KeyMaxInputSize, 16384);
					_OutputFormat = MediaFormat.CreateAudioFormat(MediaFormat.MimetypeAudioRaw, rate, channels);
					_OutputFormat.SetInteger(MediaFormat.KeyPcmEncoding, (int)Encoding.Pcm16bit);
				}
				_InputBuffers = Enumerable.Range(0, BufferCount).Select(i => ByteBuffer.AllocateDirect(capacity)).ToArray();
				_OutputBuffers = Enumerable.Range(0, BufferCount).Select(i => ByteBuffer.AllocateDirect(capacity)).ToArray();
				_InputFree = Enumerable.Repeat(true, BufferCount).ToArray();
				_OutputFree = Enumerable.Repeat(true, BufferCount).ToArray();
				_State = CodecState.Configured;
			}
		}

		public void Start()
		{
			lock (_Lock) {
				if (_State != CodecState.Configured)
					throw new Java.Lang.IllegalStateException("start in state " + _State);
				_State = CodecState.Executing;
				Monitor.PulseAll(_Lock);
			}
		}

		/// <summary>Back to uninitialized; anything not yet taken out is dropped.</summary>
		public void Stop()
		{
			lock (_Lock) {
				if (_State == CodecState.Released)
					throw new Java.Lang.IllegalStateException("stop after release");
				_State = CodecState.Uninitialized;
				_Pending.Clear();
				_AnyInput = false;
				_InputEnded = false;
				Monitor.PulseAll(_Lock);
			}
		}

		public void Release()
		{
			lock (_Lock) {
				_State = CodecState.Released;
				_Pending.Clear();
				Monitor.PulseAll(_Lock);
			}
		}

		public MediaFormat OutputFormat
		{
			get {
				lock (_Lock) {
					if (_State != CodecState.Executing)
						throw new Java.Lang.IllegalStateException("getOutputFormat in state " + _State);
					return new MediaFormat(_OutputFormat);
				}
			}
		}

		public ByteBuffer[] GetInputBuffers()
		{
			lock (_Lock) {
				if (_State != CodecState.Executing)
					throw new Java.Lang.IllegalStateException("getInputBuffers in state " + _State);
				return (ByteBuffer[])_InputBuffers.Clone();
			}
		}

		public ByteBuffer[] GetOutputBuffers()
		{
			lock (_Lock) {
				if (_State != CodecState.Executing)
					throw new Java.Lang.IllegalStateException("getOutputBuffers in state " + _State);
				return (ByteBuffer[])_OutputBuffers.Clone();
			}
		}

		/// <summary>The index of a free input buffer, or -1 when none comes within the timeout (negative: wait for ever).</summary>
		public int DequeueInputBuffer(long timeoutUs)
		{
			lock (_Lock) {
				var deadline = Deadline(timeoutUs);
				while (true) {
					CheckExecuting("dequeueInputBuffer");
					if (!_InputEnded) {
						int index = Array.IndexOf(_InputFree, true);
						if (index >= 0) {
							_InputFree[index] = false;
							_InputBuffers[index].Clear();
							return index;
						}
					}
					if (!WaitUntil(deadline))
						return (int)MediaCodecInfoState.TryAgainLater;
				}
			}
		}

		/// <summary>Hands the buffer's bytes [offset, offset+size) in; they come out as one sample.</summary>
		public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags)
		{
			lock (_Lock) {
				CheckExecuting("queueInputBuffer");
				if (index < 0 || index >= _InputBuffers.Length || _InputFree[index])
					throw new Java.Lang.IllegalStateException("queueInputBuffer: buffer " + index + " is not dequeued");
				if (offset < 0 || size < 0 || offset + size > _InputBuffers[index].Capacity())
					throw new Java.Lang.IllegalArgumentException("queueInputBuffer: bad offset or size");
				var data = new byte[size];
				Marshal.Copy(_InputBuffers[index].Memory + offset, data, 0, size);
				_InputFree[index] = true;
				if (!_AnyInput) {
					_AnyInput = true;
					_Pending.Enqueue(new Output { FormatChange = true });
				}
				var outFlags = flags & MediaCodecBufferFlags.EndOfStream;
				// Every video sample is flagged KeyFrame here, since each raw frame stands alone.
				// An Android encoder flags only its sync frames.
				if (_OutputFormat.GetString(MediaFormat.KeyMime) == MediaFormat.MimetypeVideoRaw)
					outFlags |= MediaCodecBufferFlags.KeyFrame;
				_Pending.Enqueue(new Output { Data = data, PresentationTimeUs = presentationTimeUs, Flags = outFlags });
				if ((flags & MediaCodecBufferFlags.EndOfStream) != 0)
					_InputEnded = true;
				Monitor.PulseAll(_Lock);
			}
		}

		/// <summary>
		/// The index of an output buffer holding the next sample (info tells its size, time and
		/// flags), OutputFormatChanged before the first one, or TryAgainLater at the timeout.
		/// </summary>
		public int DequeueOutputBuffer(BufferInfo info, long timeoutUs)
		{
			lock (_Lock) {
				var deadline = Deadline(timeoutUs);
				while (true) {
					CheckExecuting("dequeueOutputBuffer");
					if (_Pending.Count > 0) {
						var next = _Pending.Peek();
						if (next.FormatChange) {
							_Pending.Dequeue();
							return (int)MediaCodecInfoState.OutputFormatChanged;
						}
						int index = Array.IndexOf(_OutputFree, true);
						if (index >= 0) {
							_Pending.Dequeue();
							_OutputFree[index] = false;
							var buffer = _OutputBuffers[index];
							buffer.Clear();
							Marshal.Copy(next.Data, 0, buffer.Memory, next.Data.Length);
							buffer.Limit(next.Data.Length);
							info.Set(0, next.Data.Length, next.PresentationTimeUs, next.Flags);
							return index;
						}
					}
					if (!WaitUntil(deadline))
						return (int)MediaCodecInfoState.TryAgainLater;
				}
			}
		}

		public void ReleaseOutputBuffer(int index, bool render)
		{
			lock (_Lock) {
				CheckExecuting("releaseOutputBuffer");
				if (index < 0 || index >= _OutputBuffers.Length || _OutputFree[index])
					throw new Java.Lang.IllegalStateException("releaseOutputBuffer: buffer " + index + " is not dequeued");
				// render is never read, so the buffer is only marked free. On Android, render set
				// to true sends the buffer to the configured surface.
				_OutputFree[index] = true;
				Monitor.PulseAll(_Lock);
			}
		}

		void CheckExecuting(string call)
		{
			if (_State != CodecState.Executing)
				throw new Java.Lang.IllegalStateException(call + " in state " + _State);
		}

		static DateTime? Deadline(long timeoutUs)
		{
			return timeoutUs < 0 ? (DateTime?)null : DateTime.UtcNow.AddTicks(timeoutUs * 10);
		}

		/// <summary>Waits for a change under _Lock; false once the deadline has passed.</summary>
		bool WaitUntil(DateTime? deadline)
		{
			if (deadline == null) {
				Monitor.Wait(_Lock);
				return true;
			}
			var left = deadline.Value - DateTime.UtcNow;
			if (left <= TimeSpan.Zero)
				return false;
			Monitor.Wait(_Lock, left);
			return true;
		}

		public sealed partial class BufferInfo : Java.Lang.Object
		{
			public int Offset { get; set; }
			public int Size { get; set; }
			public long PresentationTimeUs { get; set; }
			public MediaCodecBufferFlags Flags { get; set; }

			public void Set(int newOffset, int newSize, long newTimeUs, MediaCodecBufferFlags newFlags)
			{
				Offset = newOffset;
				Size = newSize;
				PresentationTimeUs = newTimeUs;
				Flags = newFlags;
			}
		}
	}

	/// <summary>Content protection for a codec; the app passes none (null).</summary>
	public sealed partial class MediaCrypto : Java.Lang.Object
	{
	}
}
