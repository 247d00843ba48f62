// Stand-in for Android's Android.Media.MediaFormat (Mono.Android) and the media enums: a media
// stream's description as string keys ("mime", "width", "sample-rate"...) and values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Media
{
	[Flags]
	public enum MediaCodecBufferFlags
	{
		None = 0,
		KeyFrame = 1,
		CodecConfig = 2,
		EndOfStream = 4,
	}

	[Flags]
	public enum MediaCodecConfigFlags
	{
		None = 0,
		Encode = 1,
	}

	public enum MediaCodecInfoState
	{
		TryAgainLater = -1,
		OutputFormatChanged = -2,
		OutputBuffersChanged = -3,
	}

	public enum MediaCodecCapabilities
	{
		Formatyuv420planar = 19,
		Formatyuv420packedplanar = 20,
		Formatyuv420semiplanar = 21,
		Formatyuv420packedsemiplanar = 39,
		TiFormatyuv420packedsemiplanar = 2130706688,
		Qcomformatyuv420semiplanar = 2141391872,
	}

	public enum MediaCodecProfileType
	{
		Aacobjectlc = 2,
	}

	public enum MuxerOutputType
	{
		Mpeg4 = 0,
	}

	public enum AudioSource
	{
		Mic = 1,
	}

	public enum ChannelIn
	{
		Mono = 16,
	}

	public enum ChannelOut
	{
		Stereo = 12,
		FrontCenter = 16,
	}

	public enum Encoding
	{
		Pcm16bit = 2,
	}

	public enum State
	{
		Uninitialized = 0,
		Initialized = 1,
	}

	public enum RecordState
	{
		Stopped = 1,
		Recording = 3,
	}

	public sealed partial class MediaFormat : Java.Lang.Object
	{
		public const string KeyMime = "mime";
		public const string KeyWidth = "width";
		public const string KeyHeight = "height";
		public const string KeyColorFormat = "color-format";
		public const string KeyBitRate = "bitrate";
		public const string KeyFrameRate = "frame-rate";
		public const string KeyIFrameInterval = "i-frame-interval";
		public const string KeySampleRate = "sample-rate";
		public const string KeyChannelCount = "channel-count";
		public const string KeyChannelMask = "channel-mask";
		public const string KeyAacProfile = "aac-profile";
		public const string KeyMaxInputSize = "max-input-size";
		public const string KeyDuration = "durationUs";
		public const string KeyPcmEncoding = "pcm-encoding";

		/// <summary>Uncompressed video, as the stand-in codecs hand it on: YUV 4:2:0 frames.</summary>
		public const string MimetypeVideoRaw = "video/raw";
		/// <summary>Uncompressed audio: 16-bit PCM, little-endian.</summary>
		public const string MimetypeAudioRaw = "audio/raw";

		readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

		public MediaFormat()
		{
		}

		internal MediaFormat(MediaFormat other)
		{
			lock (other._Values) {
				foreach (var pair in other._Values)
					_Values[pair.Key] = pair.Value;
			}
		}

		public static MediaFormat CreateVideoFormat(string mime, int width, int height)
		{
			var format = new MediaFormat();
			format.SetString(KeyMime, mime);
			format.SetInteger(KeyWidth, width);
			format.SetInteger(KeyHeight, height);
			return format;
		}

		public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
		{
			var format = new MediaFormat();
			format.SetString(KeyMime, mime);
			format.SetInteger(KeySampleRate, sampleRate);
			format.SetInteger(KeyChannelCount, channelCount);
			return format;
		}

		public bool ContainsKey(string name)
		{
			lock (_Values)
				return _Values.ContainsKey(name);
		}

		public void SetInteger(string name, int value)
		{
			lock (_Values)
				_Values[name] = value;
		}

		public void SetLong(string name, long value)
		{
			lock (_Values)
				_Values[name] = value;
		}

		public void SetString(string name, string value)
		{
			lock (_Values)
				_Values[name] = value;
		}

		/// <summary>The integer under the key; a missing key or another type throws, as on Android.</summary>
		public int GetInteger(string name)
		{
			object value;
			lock (_Values) {
				if (!_Values.TryGetValue(name, out value))
					throw new Java.Lang.RuntimeException("No value for key " + name);
			}
			if (!(value is int))
				throw new InvalidCastException(name + " is not an integer");
			return (int)value;
		}

		public string GetString(string name)
		{
			object value;
			lock (_Values) {
				if (!_Values.TryGetValue(name, out value))
					return null;
			}
			// A value of another type gives null here, where Android's cast to String throws a
			// ClassCastException.
			return value as string;
		}

		internal long GetLong(string name)
		{
			lock (_Values)
				return _Values.TryGetValue(name, out var value) ? (long)value : 0;
		}

		internal int GetInteger(string name, int defaultValue)
		{
			return ContainsKey(name) ? GetInteger(name) : defaultValue;
		}

		public override string ToString()
		{
			lock (_Values)
				return "{" + string.Join(", ", _Values.Select(p => p.Key + "=" + p.Value)) + "}";
		}
	}
}

