using System;
using System.IO;
using System.Threading;
using Android.Graphics;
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
			engine.FrameAvailable += recording.OnVideoSampleAvailable;
			return engine;
		}

		/// <summary>Hands the engine a dark grey camera frame (I420), as the camera manager does.</summary>
		static void Film(FacePaintManager engine)
		{
			FacePaintManagerTests.Hand(engine, FacePaintManagerTests.I420(Width, Height, 40, 128, 128), Width, Height);
		}

		[Fact]
		public async System.Threading.Tasks.Task SnapshotTakesTheNextFrameAndSavesItAsJpegAtThePhotoPath()
		{
			var recording = new RecordingManager(Width, Height, "GarreRio", null, Width * Height * 3, 22050, 1, 64000);
			var engine = Engine(recording);
			Assert.Null(recording.GetRecordPath());

			var snapshot = recording.TakeSnapshot();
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
			recording.RecordingFinished += finished.Set;
			recording.RecordingFailed += () => { failed = true; finished.Set(); };
			var engine = Engine(recording);

			recording.StartRecording();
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
			for (int i = 0; i < extractor.TrackCount; i++)
			{
				if (extractor.GetTrackFormat(i).GetString(Android.Media.MediaFormat.KeyMime).StartsWith("video/"))
					video = i;
			}
			Assert.True(video >= 0, "no video track");
			var format = extractor.GetTrackFormat(video);
			Assert.Equal((Width, Height), (format.GetInteger(Android.Media.MediaFormat.KeyWidth), format.GetInteger(Android.Media.MediaFormat.KeyHeight)));
			extractor.SelectTrack(video);
			var sample = Java.Nio.ByteBuffer.AllocateDirect(Width * Height * 3 / 2);
			int frames = 0;
			byte[] first = null;
			while (extractor.ReadSampleData(sample, 0) > 0)
			{
				if (first == null)
				{
					first = new byte[Width * Height];
					sample.Get(first);
				}
				frames++;
				extractor.Advance();
			}
			extractor.Release();
			Assert.Equal(10, frames);
			// Luma: dark where the camera saw grey, bright under the watermark.
			Assert.InRange(first[0], 30, 50);
			Assert.True(first[(Height - 1) * Width + Width - 1] > 200, "no watermark at the bottom-right");
		}
	}
}
