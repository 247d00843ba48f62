/*
 * Runs the recording manager and the video recorder on real media codecs with a 96 by 128 picture.
 * The engine is started with the manager subscribed to its frames, test frames are handed to the
 * engine as a camera would hand them, and the written files are read back. A snapshot completes on
 * a frame that arrives after it is asked for and is saved as a JPEG. A video recording writes one
 * video sample per frame handed in, with the watermark blended in. A preset sound shorter than the
 * video ends up whole in the video's audio track. The "FacePaint" collection keeps these tests
 * from running in parallel with others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Graphics;
using Android.Media;
using SelreBex.FacePaintSDKXamarin;
using SelreBex.RecordManagerXamarin;
using GarreRio.Tests.FacePaint;
using SkiaSharp;
using Xunit;

namespace GarreRio.Tests.Media
{
	[Collection("FacePaint")]
	public class RecordingManagerTests
	{
		const int Width = 96;
		const int Height = 128;

		/// <summary>The engine, with the recording manager taking its frames as the app subscribes it.</summary>
		static FacePaintManager Engine(RecordingManager recording)
		{
			var engine = new FacePaintManagerInternal("licence");
			engine.Start();
			// Subscribing before any frame is handed in means every filmed frame reaches the
			// recording manager.
			engine.FrameAvailable += recording.OnVideoSampleAvailable;
			return engine;
		}

		/// <summary>Hands the engine a dark grey camera frame (I420), as the camera manager does.</summary>
		static void Film(FacePaintManager engine)
		{
			// Luma 40 with both chroma planes at 128 gives a dark, neutral grey.
			FacePaintManagerTests.Hand(engine, FacePaintManagerTests.I420(Width, Height, 40, 128, 128), Width, Height);
		}

		[Fact]
		public async System.Threading.Tasks.Task SnapshotTakesTheNextFrameAndSavesItAsJpegAtThePhotoPath()
		{
			var recording = new RecordingManager(Width, Height, "GarreRio", null, Width * Height * 3, 22050, 1, 64000);
			var engine = Engine(recording);
			// No path exists before anything has been saved.
			Assert.Null(recording.GetRecordPath());

			var snapshot = recording.TakeSnapshot();
			// Frames keep coming every 20 ms after the request, because the snapshot takes a frame
			// that arrives after it; the deadline ends the loop after 10 seconds if none is taken.
			var deadline = DateTime.UtcNow.AddSeconds(10);
			while (!snapshot.IsCompleted && DateTime.UtcNow < deadline)
			{
				Film(engine);
				Thread.Sleep(20);
			}

			Assert.True(snapshot.IsCompleted, "the snapshot never took a frame");
			Assert.True(await snapshot);
			Assert.Equal(RecordingMode.Snapshot, recording.RecordingMode);
			var path = recording.GetRecordPath();
			Assert.EndsWith("." + RecordingManager.IMAGE_FORMAT, path);
			var bytes = File.ReadAllBytes(path);
			// 0xFF 0xD8 is the JPEG start-of-image marker.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
			using (var picture = SKBitmap.Decode(bytes))
				Assert.Equal((Width, Height), (picture.Width, picture.Height));
			var last = (Bitmap)recording.GetLastSnapshot();
			Assert.Equal((Width, Height), (last.Width, last.Height));
		}

		[Fact]
		public void RecordingWritesTheWatermarkedFramesToTheVideoFile()
		{
			// An opaque white watermark, which the recording blends into each frame's bottom-right.
			Bitmap watermark;
			using (var white = new SKBitmap(32, 16))
			{
				white.Erase(SKColors.White);
				var png = white.Encode(SKEncodedImageFormat.Png, 100).ToArray();
				watermark = BitmapFactory.DecodeByteArray(png, 0, png.Length);
			}
			var recording = new RecordingManager(Width, Height, "GarreRio", watermark, Width * Height * 3, 22050, 1, 64000);
			var finished = new ManualResetEventSlim(false);
			bool failed = false;
			// Either event sets the same signal, so the wait below ends on success or failure, and
			// failed tells the two apart.
			recording.RecordingFinished += finished.Set;
			recording.RecordingFailed += () => { failed = true; finished.Set(); };
			var engine = Engine(recording);

			recording.StartRecording();
			// Ten frames 40 ms apart; the check below expects exactly ten video samples.
			for (int i = 0; i < 10; i++)
			{
				Film(engine);
				Thread.Sleep(40);
			}
			recording.StopRecording();

			Assert.True(finished.Wait(TimeSpan.FromSeconds(10)), "the recording never finished");
			Assert.False(failed);
			Assert.Equal(RecordingMode.Video, recording.RecordingMode);
			var path = recording.GetRecordPath();
			Assert.EndsWith("." + RecordingManager.VIDEO_FORMAT, path);

			var extractor = new Android.Media.MediaExtractor();
			extractor.SetDataSource(path);
			int video = -1;
			// Finds the video track by its MIME type, since other tracks may sit beside it.
			for (int i = 0; i < extractor.TrackCount; i++)
			{
				if (extractor.GetTrackFormat(i).GetString(Android.Media.MediaFormat.KeyMime).StartsWith("video/"))
					video = i;
			}
			Assert.True(video >= 0, "no video track");
			var format = extractor.GetTrackFormat(video);
			Assert.Equal((Width, Height), (format.GetInteger(Android.Media.MediaFormat.KeyWidth), format.GetInteger(Android.Media.MediaFormat.KeyHeight)));
			extractor.SelectTrack(video);
			// Room for one I420 frame: 96 × 128 luma bytes plus two quarter-size chroma planes,
			// 12288 + 2 × 3072 = 18432.
			var sample = Java.Nio.ByteBuffer.AllocateDirect(Width * Height * 3 / 2);
			int frames = 0;
			byte[] first = null;
			while (extractor.ReadSampleData(sample, 0) > 0)
			{
				if (first == null)
				{
					first = new byte[Width * Height];
					// Only the first sample's first 12288 bytes are kept; the checks below read
					// them as that frame's luma plane.
					sample.Get(first);
				}
				frames++;
				extractor.Advance();
			}
			extractor.Release();
			Assert.Equal(10, frames);
			// Luma: dark where the camera saw grey, bright under the watermark.
			Assert.InRange(first[0], 30, 50);
			// The last luma byte, index 127 × 96 + 95 = 12287, is the bottom-right pixel, which
			// lies under the white watermark.
			Assert.True(first[(Height - 1) * Width + Width - 1] > 200, "no watermark at the bottom-right");
		}

		/// <summary>A sound file as the phone writes one: 16-bit mono PCM at 22050 Hz in chunks of 2048 bytes, chunk i all i+1.</summary>
		static string Sound(int chunks)
		{
			// A unique name in the temp folder, so runs never share a file.
			var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sound-" + Guid.NewGuid().ToString("N") + ".mp4");
			var muxer = new MediaMuxer(path, MuxerOutputType.Mpeg4);
			int track = muxer.AddTrack(MediaFormat.CreateAudioFormat(MediaFormat.MimetypeAudioRaw, 22050, 1));
			muxer.Start();
			var chunk = Java.Nio.ByteBuffer.AllocateDirect(2048);
			var info = new MediaCodec.BufferInfo();
			for (int i = 0; i < chunks; i++)
			{
				// Clear resets the position, so each Put fills the buffer from its start.
				chunk.Clear();
				chunk.Put(Enumerable.Repeat((byte)(i + 1), 2048).ToArray());
				// 2048 bytes at 2 bytes a sample is 1024 samples, or 1024/22050 s, so chunk i
				// starts at i × 2048 × 1000000 / 44100 µs. Chunk 1 starts at 46439 µs, and 11
				// chunks end near 0.51 s.
				info.Set(0, 2048, i * 2048 * 1000000L / 44100, MediaCodecBufferFlags.None);
				muxer.WriteSampleData(track, chunk, info);
			}
			muxer.Stop();
			muxer.Release();
			return path;
		}

		[Fact]
		public void APresetSoundShorterThanTheVideoGoesIntoItWholeAndAloneAndTheVideoStillFinishes()
		{
			// About half a second of sound under a second of video.
			var recorder = new VideoRecorder_MediaCodec(Width, Height, 524288, 64000, Sound(11));
			var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "video-" + Guid.NewGuid().ToString("N") + ".mp4");
			Assert.True(recorder.SetupRecording(path));
			// A pinned, all-zero buffer of four bytes a pixel serves as every video frame; pinning
			// keeps its address fixed while the recorder reads it, and the finally block frees it.
			var picture = GCHandle.Alloc(new byte[Width * Height * 4], GCHandleType.Pinned);
			var finished = new System.Threading.Tasks.TaskCompletionSource<bool>();
			try
			{
				recorder.StartRecording(0);
				for (int i = 0; i < 25; i++)
				{
					// Timestamps are 40000 µs apart, so 25 frames span one second, about twice the
					// sound's length.
					recorder.WriteVideoSampleBuffer(picture.AddrOfPinnedObject(), i * 40000L);
					Thread.Sleep(40);
				}
				// The callback's bool is the recording's result, checked after the buffer is
				// freed.
				recorder.FinishRecording(finished.SetResult);
				Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(10)), "the recording never finished");
			}
			finally
			{
				picture.Free();
			}
			Assert.True(finished.Task.Result);

			var extractor = new MediaExtractor();
			extractor.SetDataSource(path);
			for (int i = 0; i < extractor.TrackCount; i++)
			{
				if (extractor.GetTrackFormat(i).GetString(MediaFormat.KeyMime).StartsWith("audio/"))
					extractor.SelectTrack(i);
			}
			var sample = Java.Nio.ByteBuffer.AllocateDirect(1 << 16);
			var sound = new System.Collections.Generic.List<byte>();
			int size;
			while ((size = extractor.ReadSampleData(sample, 0)) > 0)
			{
				var bytes = new byte[size];
				sample.Get(bytes);
				sound.AddRange(bytes);
				extractor.Advance();
			}
			extractor.Release();
			Assert.Equal(11 * 2048, sound.Count);
			// Byte i belongs to chunk i / 2048 and must equal that chunk's index plus one, so the
			// sound arrived whole, in order and unchanged.
			Assert.True(sound.Select((b, i) => b == i / 2048 + 1).All(x => x), "the sound's samples are not as written");
		}
	}
}
