// Stand-in for Android's Android.Media.MediaMuxer (Mono.Android): writes an MP4 (ISO base media)
// file at the path: 'ftyp', then the samples into 'mdat' as they come, and on Stop the 'moov' with
// one track per AddTrack. The stand-in codecs' raw streams are stored as they are: video as YUV
// 4:2:0 frames (sample entry 'I420' or 'NV12', by colour format), audio as 16-bit little-endian
// PCM (sample entry 'ipcm' with its 'pcmC', ISO/IEC 23003-5). Tracks that start later than the
// first get an edit list that delays them, so sound and picture stay in step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Java.Nio;

namespace Android.Media
{
	public partial class MediaMuxer : Java.Lang.Object
	{
		enum MuxerState { Initialized, Started, Stopped, Released }

		sealed class Track
		{
			public MediaFormat Format;
			public bool Video;
			public readonly List<long> Offsets = new List<long>();
			public readonly List<int> Sizes = new List<int>();
			public readonly List<long> TimesUs = new List<long>();
		}

		readonly object _Lock = new object();
		readonly List<Track> _Tracks = new List<Track>();
		FileStream _File;
		long _MdatStart;
		MuxerState _State = MuxerState.Initialized;

		/// <summary>Creates (or empties) the file at the path.</summary>
		public MediaMuxer(string path, MuxerOutputType format)
		{
			if (path == null)
				throw new Java.Lang.IllegalArgumentException("path must not be null");
			if (format != MuxerOutputType.Mpeg4)
				throw new Java.Lang.IllegalArgumentException("format: " + format + " is invalid");
			try {
				_File = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			} catch (IOException e) {
				throw new Java.IO.IOException(e.Message);
			} catch (UnauthorizedAccessException e) {
				throw new Java.IO.IOException(e.Message);
			}
			Write(Mp4.Box("ftyp", Mp4.Str("isom"), Mp4.U32(512), Mp4.Str("isom"), Mp4.Str("iso2"), Mp4.Str("mp41")));
		}

		/// <summary>Adds a track for a stream the codecs give out (video/raw, audio/raw); before Start only.</summary>
		public int AddTrack(MediaFormat format)
		{
			lock (_Lock) {
				if (_State != MuxerState.Initialized)
					throw new Java.Lang.IllegalStateException("Muxer is not initialized.");
				string mime = format.GetString(MediaFormat.KeyMime);
				if (mime != MediaFormat.MimetypeVideoRaw && mime != MediaFormat.MimetypeAudioRaw)
					throw new Java.Lang.IllegalArgumentException("Unsupported mime '" + mime + "'");
				var track = new Track { Format = new MediaFormat(format), Video = mime == MediaFormat.MimetypeVideoRaw };
				// Reads the fields now, so a format without them is refused here as on a phone.
				if (track.Video) {
					format.GetInteger(MediaFormat.KeyWidth);
					format.GetInteger(MediaFormat.KeyHeight);
				} else {
					format.GetInteger(MediaFormat.KeySampleRate);
					format.GetInteger(MediaFormat.KeyChannelCount);
				}
				_Tracks.Add(track);
				return _Tracks.Count - 1;
			}
		}

		public void Start()
		{
			lock (_Lock) {
				if (_State != MuxerState.Initialized)
					throw new Java.Lang.IllegalStateException("Can't start due to wrong state.");
				if (_Tracks.Count == 0)
					throw new Java.Lang.IllegalStateException("Muxer has no tracks.");
				Write(Mp4.U32(0));
				Write(Mp4.Str("mdat"));
				_MdatStart = _File.Position;
				_State = MuxerState.Started;
			}
		}

		/// <summary>Writes info.Size bytes from the buffer at info.Offset as the track's next sample.</summary>
		public void WriteSampleData(int trackIndex, ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
		{
			lock (_Lock) {
				if (_State != MuxerState.Started)
					throw new Java.Lang.IllegalStateException("writeSampleData() is called in invalid state " + _State);
				if (trackIndex < 0 || trackIndex >= _Tracks.Count)
					throw new Java.Lang.IllegalArgumentException("trackIndex is invalid");
				if (byteBuf == null)
					throw new Java.Lang.IllegalArgumentException("byteBuffer must not be null");
				if (bufferInfo.Size < 0 || bufferInfo.Offset < 0 || bufferInfo.Offset + bufferInfo.Size > byteBuf.Capacity() || bufferInfo.PresentationTimeUs < 0)
					throw new Java.Lang.IllegalArgumentException("bufferInfo must specify a valid buffer offset, size and presentation time");
				if (bufferInfo.Size == 0)
					return;
				// bufferInfo.Flags is never read, so no sample is marked as a sync sample.
				// Android's muxer uses the key-frame flag to mark sync samples in the file.
				var data = new byte[bufferInfo.Size];
				Marshal.Copy(byteBuf.Memory + bufferInfo.Offset, data, 0, data.Length);
				var track = _Tracks[trackIndex];
				track.Offsets.Add(_File.Position);
				track.Sizes.Add(data.Length);
				track.TimesUs.Add(bufferInfo.PresentationTimeUs);
				_File.Write(data, 0, data.Length);
			}
		}

		/// <summary>Ends the file: closes 'mdat' and writes the tracks' tables ('moov').</summary>
		public void Stop()
		{
			lock (_Lock) {
				if (_State != MuxerState.Started)
					throw new Java.Lang.IllegalStateException("Can't stop due to wrong state.");
				long end = _File.Position;
				_File.Position = _MdatStart - 8;
				Write(Mp4.U32((uint)(end - _MdatStart + 8)));
				_File.Position = end;
				Write(Mp4.Moov(_Tracks.Select(t => new Mp4.TrackData(t.Format, t.Video, t.Offsets, t.Sizes, t.TimesUs)).ToList()));
				_File.Flush();
				_File.Dispose();
				_File = null;
				_State = MuxerState.Stopped;
			}
		}

		public void Release()
		{
			lock (_Lock) {
				if (_File != null) {
					_File.Dispose();
					_File = null;
				}
				_State = MuxerState.Released;
			}
		}

		void Write(byte[] bytes)
		{
			_File.Write(bytes, 0, bytes.Length);
		}
	}

	/// <summary>The MP4 boxes the muxer writes and the extractor reads.</summary>
	static class Mp4
	{
		public const int VideoTimescale = 90000;
		public const int MovieTimescale = 1000;

		public sealed class TrackData
		{
			public readonly MediaFormat Format;
			public readonly bool Video;
			public readonly IList<long> Offsets;
			public readonly IList<int> Sizes;
			public readonly IList<long> TimesUs;

			public TrackData(MediaFormat format, bool video, IList<long> offsets, IList<int> sizes, IList<long> timesUs)
			{
				Format = format;
				Video = video;
				Offsets = offsets;
				Sizes = sizes;
				TimesUs = timesUs;
			}

			public int Timescale
			{
				get { return Video ? VideoTimescale : Format.GetInteger(MediaFormat.KeySampleRate); }
			}

			public int Channels
			{
				get { return Video ? 0 : Format.GetInteger(MediaFormat.KeyChannelCount); }
			}

			/// <summary>Each sample's length in the track's timescale: video by the times, audio by its PCM frames.</summary>
			public uint[] Durations()
			{
				int n = Sizes.Count;
				var durations = new uint[n];
				for (int i = 0; i < n; i++) {
					if (!Video) {
						durations[i] = (uint)(Sizes[i] / (2 * Channels));
					} else if (i + 1 < n) {
						durations[i] = (uint)Math.Max(1, (TimesUs[i + 1] - TimesUs[i]) * VideoTimescale / 1000000);
					} else {
						int fps = Format.GetInteger(MediaFormat.KeyFrameRate, 30);
						durations[i] = i > 0 ? durations[i - 1] : (uint)(VideoTimescale / Math.Max(1, fps));
					}
				}
				return durations;
			}
		}

		public static byte[] Moov(IList<TrackData> tracks)
		{
			long startUs = tracks.Where(t => t.TimesUs.Count > 0).Select(t => t.TimesUs[0]).DefaultIfEmpty(0).Min();
			var traks = new List<byte[]>();
			long movieDuration = 0;
			for (int i = 0; i < tracks.Count; i++) {
				var t = tracks[i];
				long mediaDuration = t.Durations().Sum(d => (long)d);
				long delayUs = t.TimesUs.Count > 0 ? t.TimesUs[0] - startUs : 0;
				long delay = delayUs * MovieTimescale / 1000000;
				long trackDuration = delay + mediaDuration * MovieTimescale / t.Timescale;
				movieDuration = Math.Max(movieDuration, trackDuration);
				traks.Add(Trak(t, i + 1, (uint)trackDuration, (uint)delay, (uint)mediaDuration));
			}
			var mvhd = FullBox("mvhd", 0, 0, U32(0), U32(0), U32(MovieTimescale), U32((uint)movieDuration),
				U32(0x00010000), U16(0x0100), Zeros(10), Matrix(), Zeros(24), U32((uint)tracks.Count + 1));
			return Box("moov", new[] { mvhd }.Concat(traks).ToArray());
		}

		static byte[] Trak(TrackData t, int id, uint duration, uint delay, uint mediaDuration)
		{
			int width = t.Video ? t.Format.GetInteger(MediaFormat.KeyWidth) : 0;
			int height = t.Video ? t.Format.GetInteger(MediaFormat.KeyHeight) : 0;
			var tkhd = FullBox("tkhd", 0, 3, U32(0), U32(0), U32((uint)id), U32(0), U32(duration), Zeros(8),
				U16(0), U16(0), U16(t.Video ? (ushort)0 : (ushort)0x0100), U16(0), Matrix(), U32((uint)width << 16), U32((uint)height << 16));
			var parts = new List<byte[]> { tkhd };
			if (delay > 0) {
				// An empty edit for the delay, then the whole media from its start.
				var elst = FullBox("elst", 0, 0, U32(2), U32(delay), U32(0xFFFFFFFF), U32(0x00010000),
					U32(duration - delay), U32(0), U32(0x00010000));
				parts.Add(Box("edts", elst));
			}
			var mdhd = FullBox("mdhd", 0, 0, U32(0), U32(0), U32((uint)t.Timescale), U32(mediaDuration), U16(0x55C4), U16(0));
			var hdlr = FullBox("hdlr", 0, 0, U32(0), Str(t.Video ? "vide" : "soun"), Zeros(12),
				System.Text.Encoding.ASCII.GetBytes((t.Video ? "VideoHandle" : "SoundHandle") + "\0"));
			var mediaHeader = t.Video ? FullBox("vmhd", 0, 1, Zeros(8)) : FullBox("smhd", 0, 0, Zeros(4));
			var dinf = Box("dinf", FullBox("dref", 0, 0, U32(1), FullBox("url ", 0, 1)));
			var minf = Box("minf", mediaHeader, dinf, Stbl(t, width, height));
			parts.Add(Box("mdia", mdhd, hdlr, minf));
			return Box("trak", parts.ToArray());
		}

		static byte[] Stbl(TrackData t, int width, int height)
		{
			byte[] entry;
			if (t.Video) {
				int color = t.Format.GetInteger(MediaFormat.KeyColorFormat);
				string fourcc = IsSemiPlanar(color) ? "NV12" : "I420";
				var compressor = new byte[32];
				compressor[0] = 3;
				System.Text.Encoding.ASCII.GetBytes("raw", 0, 3, compressor, 1);
				entry = Box(fourcc, Zeros(6), U16(1), Zeros(16), U16((ushort)width), U16((ushort)height),
					U32(0x00480000), U32(0x00480000), U32(0), U16(1), compressor, U16(0x0018), U16(0xFFFF));
			} else {
				int rate = t.Format.GetInteger(MediaFormat.KeySampleRate);
				entry = Box("ipcm", Zeros(6), U16(1), Zeros(8), U16((ushort)t.Channels), U16(16), U16(0), U16(0),
					U32((uint)rate << 16), FullBox("pcmC", 0, 0, new byte[] { 1, 16 }));
			}
			var stsd = FullBox("stsd", 0, 0, U32(1), entry);
			var durations = t.Durations();
			var runs = new List<byte[]>();
			int count = 0;
			for (int i = 0; i < durations.Length; i++) {
				if (i + 1 < durations.Length && durations[i + 1] == durations[i]) {
					count++;
					continue;
				}
				runs.Add(U32((uint)(count + 1)));
				runs.Add(U32(durations[i]));
				count = 0;
			}
			var stts = FullBox("stts", 0, 0, new[] { U32((uint)(runs.Count / 2)) }.Concat(runs).ToArray());
			var stsc = FullBox("stsc", 0, 0, U32(1), U32(1), U32(1), U32(1));
			var stsz = FullBox("stsz", 0, 0, new[] { U32(0), U32((uint)t.Sizes.Count) }.Concat(t.Sizes.Select(s => U32((uint)s))).ToArray());
			var co64 = FullBox("co64", 0, 0, new[] { U32((uint)t.Offsets.Count) }.Concat(t.Offsets.Select(o => U64((ulong)o))).ToArray());
			return Box("stbl", stsd, stts, stsc, stsz, co64);
		}

		public static bool IsSemiPlanar(int color)
		{
			switch ((MediaCodecCapabilities)color) {
			case MediaCodecCapabilities.Formatyuv420semiplanar:
			case MediaCodecCapabilities.Formatyuv420packedsemiplanar:
			case MediaCodecCapabilities.TiFormatyuv420packedsemiplanar:
			case MediaCodecCapabilities.Qcomformatyuv420semiplanar:
				return true;
			default:
				return false;
			}
		}

		static byte[] Matrix()
		{
			return Concat(U32(0x00010000), U32(0), U32(0), U32(0), U32(0x00010000), U32(0), U32(0), U32(0), U32(0x40000000));
		}

		public static byte[] Box(string type, params byte[][] parts)
		{
			var body = Concat(parts);
			return Concat(U32((uint)(body.Length + 8)), Str(type), body);
		}

		public static byte[] FullBox(string type, int version, int flags, params byte[][] parts)
		{
			return Box(type, new[] { U32((uint)((version << 24) | flags)) }.Concat(parts).ToArray());
		}

		static byte[] Concat(params byte[][] parts)
		{
			var all = new byte[parts.Sum(p => p.Length)];
			int at = 0;
			foreach (var p in parts) {
				System.Buffer.BlockCopy(p, 0, all, at, p.Length);
				at += p.Length;
			}
			return all;
		}

		public static byte[] Str(string fourcc)
		{
			return System.Text.Encoding.ASCII.GetBytes(fourcc);
		}

		public static byte[] U16(ushort v)
		{
			return new[] { (byte)(v >> 8), (byte)v };
		}

		public static byte[] U32(uint v)
		{
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static byte[] U64(ulong v)
		{
			return Concat(U32((uint)(v >> 32)), U32((uint)v));
		}

		static byte[] Zeros(int n)
		{
			return new byte[n];
		}
	}
}
