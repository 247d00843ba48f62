// Stand-in for Android's Android.Media.MediaExtractor (Mono.Android): reads the tracks and samples
// of an MP4 file of the kind the MediaMuxer stand-in writes (raw YUV video, 'ipcm' PCM audio).
// Any other file is refused as one it has no extractor for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Java.Nio;

namespace Android.Media
{
	public partial class MediaExtractor : Java.Lang.Object
	{
		sealed class Sample
		{
			public int Track;
			public long Offset;
			public int Size;
			public long TimeUs;
		}

		readonly List<MediaFormat> _Formats = new List<MediaFormat>();
		readonly List<List<Sample>> _Samples = new List<List<Sample>>();
		readonly HashSet<int> _Selected = new HashSet<int>();
		List<Sample> _Order = new List<Sample>();
		int _Next;
		FileStream _File;
		long _Base;

		public MediaExtractor()
		{
		}

		public void SetDataSource(string path)
		{
			Open(path, 0, -1);
		}

		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
		{
			Open(fd.Path, offset, length);
		}

		public int TrackCount
		{
			get { return _Formats.Count; }
		}

		public MediaFormat GetTrackFormat(int index)
		{
			if (index < 0 || index >= _Formats.Count)
				throw new Java.Lang.IllegalArgumentException("track " + index);
			return new MediaFormat(_Formats[index]);
		}

		public void SelectTrack(int index)
		{
			if (index < 0 || index >= _Formats.Count)
				throw new Java.Lang.IllegalArgumentException("track " + index);
			_Selected.Add(index);
			Reorder();
		}

		/// <summary>Copies the current sample into the buffer at the offset; -1 when no sample is left.</summary>
		public int ReadSampleData(ByteBuffer byteBuf, int offset)
		{
			if (_Next >= _Order.Count)
				return -1;
			var sample = _Order[_Next];
			if (offset + sample.Size > byteBuf.Capacity())
				throw new Java.Lang.IllegalArgumentException("buffer too small for the sample");
			var data = new byte[sample.Size];
			_File.Position = _Base + sample.Offset;
			ReadFully(_File, data);
			Marshal.Copy(data, 0, byteBuf.Memory + offset, data.Length);
			byteBuf.Limit(offset + data.Length);
			byteBuf.Position(offset);
			return data.Length;
		}

		/// <summary>The current sample's time in microseconds, -1 when none is left.</summary>
		public long SampleTime
		{
			get { return _Next < _Order.Count ? _Order[_Next].TimeUs : -1; }
		}

		public bool Advance()
		{
			if (_Next >= _Order.Count)
				return false;
			_Next++;
			return _Next < _Order.Count;
		}

		public void Release()
		{
			if (_File != null) {
				_File.Dispose();
				_File = null;
			}
		}

		void Reorder()
		{
			_Order = _Samples.SelectMany(s => s).Where(s => _Selected.Contains(s.Track)).OrderBy(s => s.TimeUs).ThenBy(s => s.Track).ToList();
			_Next = 0;
		}

		void Open(string path, long offset, long length)
		{
			try {
				_File = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				_Base = offset;
				long end = length < 0 ? _File.Length : Math.Min(_File.Length, offset + length);
				var moov = FindBox(offset, end, "moov");
				if (moov == null)
					throw new InvalidDataException("no moov");
				foreach (var trak in Children(moov.Value.Item1, moov.Value.Item2, "trak"))
					ReadTrack(trak.Item1, trak.Item2);
			} catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentException || e is UnauthorizedAccessException) {
				Release();
				_Formats.Clear();
				_Samples.Clear();
				throw new Java.IO.IOException("Failed to instantiate extractor.");
			}
		}

		void ReadTrack(long start, long end)
		{
			var mdia = Child(start, end, "mdia");
			var mdhd = Body(Child(mdia.Item1, mdia.Item2, "mdhd"));
			var hdlr = Body(Child(mdia.Item1, mdia.Item2, "hdlr"));
			var minf = Child(mdia.Item1, mdia.Item2, "minf");
			var stbl = Child(minf.Item1, minf.Item2, "stbl");
			int timescale = (int)U32(mdhd, 12);
			string handler = System.Text.Encoding.ASCII.GetString(hdlr, 8, 4);
			var stsd = Body(Child(stbl.Item1, stbl.Item2, "stsd"));
			string fourcc = System.Text.Encoding.ASCII.GetString(stsd, 12, 4);
			MediaFormat format;
			if (handler == "vide" && (fourcc == "I420" || fourcc == "NV12")) {
				format = MediaFormat.CreateVideoFormat(MediaFormat.MimetypeVideoRaw, U16(stsd, 16 + 24), U16(stsd, 16 + 26));
				format.SetInteger(MediaFormat.KeyColorFormat, (int)(fourcc == "NV12" ? MediaCodecCapabilities.Formatyuv420semiplanar : MediaCodecCapabilities.Formatyuv420planar));
			} else if (handler == "soun" && fourcc == "ipcm") {
				format = MediaFormat.CreateAudioFormat(MediaFormat.MimetypeAudioRaw, (int)(U32(stsd, 16 + 24) >> 16), U16(stsd, 16 + 16));
				format.SetInteger(MediaFormat.KeyPcmEncoding, (int)Encoding.Pcm16bit);
			} else {
				throw new InvalidDataException("unsupported track " + handler + "/" + fourcc);
			}
			var stts = Body(Child(stbl.Item1, stbl.Item2, "stts"));
			var stsc = Body(Child(stbl.Item1, stbl.Item2, "stsc"));
			var stsz = Body(Child(stbl.Item1, stbl.Item2, "stsz"));
			// Chunk offsets are read only from a co64 box, so a file that lists its chunks in the
			// 32-bit stco box fails here with the "Failed to instantiate extractor." IOException,
			// unlike Android's MP4 extractor, which reads either box.
			var co64 = Body(Child(stbl.Item1, stbl.Item2, "co64"));
			int count = (int)U32(stsz, 8);
			int fixedSize = (int)U32(stsz, 4);
			var sizes = Enumerable.Range(0, count).Select(i => fixedSize != 0 ? fixedSize : (int)U32(stsz, 12 + i * 4)).ToList();
			var times = new List<long>();
			long clock = 0;
			for (int run = 0, runs = (int)U32(stts, 4); run < runs; run++) {
				uint n = U32(stts, 8 + run * 8), delta = U32(stts, 12 + run * 8);
				for (uint k = 0; k < n; k++) {
					times.Add(clock * 1000000 / timescale);
					clock += delta;
				}
			}
			int chunks = (int)U32(co64, 4);
			var chunkOffsets = Enumerable.Range(0, chunks).Select(i => ((long)U32(co64, 8 + i * 8) << 32) | U32(co64, 12 + i * 8)).ToList();
			var samples = new List<Sample>();
			int track = _Formats.Count, entries = (int)U32(stsc, 4), sampleIndex = 0;
			for (int chunk = 0; chunk < chunks && sampleIndex < count; chunk++) {
				int perChunk = 1;
				for (int e = 0; e < entries; e++) {
					if (U32(stsc, 8 + e * 12) - 1 <= chunk)
						perChunk = (int)U32(stsc, 12 + e * 12);
				}
				long at = chunkOffsets[chunk];
				for (int k = 0; k < perChunk && sampleIndex < count; k++, sampleIndex++) {
					samples.Add(new Sample { Track = track, Offset = at, Size = sizes[sampleIndex], TimeUs = sampleIndex < times.Count ? times[sampleIndex] : clock * 1000000 / timescale });
					at += sizes[sampleIndex];
				}
			}
			format.SetInteger(MediaFormat.KeyMaxInputSize, sizes.DefaultIfEmpty(0).Max());
			format.SetLong(MediaFormat.KeyDuration, clock * 1000000 / timescale);
			_Formats.Add(format);
			_Samples.Add(samples);
		}

		(long, long)? FindBox(long start, long end, string type)
		{
			foreach (var box in Boxes(start, end)) {
				if (box.Item1 == type)
					return (box.Item2, box.Item3);
			}
			return null;
		}

		(long, long) Child(long start, long end, string type)
		{
			var box = FindBox(start, end, type);
			if (box == null)
				throw new InvalidDataException("no " + type);
			return box.Value;
		}

		IEnumerable<(long, long)> Children(long start, long end, string type)
		{
			return Boxes(start, end).Where(b => b.Item1 == type).Select(b => (b.Item2, b.Item3)).ToList();
		}

		/// <summary>The boxes between start and end: type, body start, body end.</summary>
		List<(string, long, long)> Boxes(long start, long end)
		{
			var boxes = new List<(string, long, long)>();
			var header = new byte[16];
			long at = start;
			while (at + 8 <= end) {
				_File.Position = at;
				ReadFully(_File, header, 8);
				long size = U32(header, 0);
				string type = System.Text.Encoding.ASCII.GetString(header, 4, 4);
				long body = at + 8;
				if (size == 1) {
					ReadFully(_File, header, 8);
					size = (long)(((ulong)U32(header, 0) << 32) | U32(header, 4));
					body += 8;
				} else if (size == 0) {
					size = end - at;
				}
				if (size < body - at || at + size > end)
					throw new InvalidDataException("bad box " + type);
				boxes.Add((type, body, at + size));
				at += size;
			}
			return boxes;
		}

		byte[] Body((long, long) box)
		{
			var data = new byte[box.Item2 - box.Item1];
			_File.Position = box.Item1;
			ReadFully(_File, data);
			return data;
		}

		static void ReadFully(Stream stream, byte[] data, int count = -1)
		{
			if (count < 0)
				count = data.Length;
			int read = 0;
			while (read < count) {
				int n = stream.Read(data, read, count - read);
				if (n <= 0)
					throw new InvalidDataException("file ends early");
				read += n;
			}
		}

		static uint U32(byte[] data, int at)
		{
			if (at + 4 > data.Length)
				throw new InvalidDataException("box too short");
			return ((uint)data[at] << 24) | ((uint)data[at + 1] << 16) | ((uint)data[at + 2] << 8) | data[at + 3];
		}

		static int U16(byte[] data, int at)
		{
			if (at + 2 > data.Length)
				throw new InvalidDataException("box too short");
			return (data[at] << 8) | data[at + 1];
		}
	}
}
