/*
 * Feeds one-colour I420 pictures to FacePaintManagerInternal through a pinned pointer and checks
 * what reaches FrameAvailable: size, picture, reference-counted pooling of FacePaintFrame,
 * discarding, throttled input and calibration callbacks. Except in the throttle test, the handler
 * has run by the time ProcessVideoSample returns, so assertions follow Hand directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SelreBex.FacePaintSDKXamarin;
using SelreBex.swig.FacePaintSDK;
using SkiaSharp;
using Xunit;

namespace GarreRio.Tests.FacePaint
{
	// FacePaintFrame's pool is static: these tests share one collection so they do not run at once.
	[Collection("FacePaint")]
	public class FacePaintManagerTests
	{
		// An I420 frame of one colour, as the camera manager hands it on after rotating.
		internal static byte[] I420(int width, int height, byte y, byte u, byte v)
		{
			// A Y plane of width times height bytes is followed by U and V planes of a quarter
			// each, so 32x24 gives 768 + 192 + 192 = 1152 bytes. Width and height must be even for
			// the quarters to be whole.
			var frame = new byte[width * height * 3 / 2];
			Array.Fill(frame, y, 0, width * height);
			Array.Fill(frame, u, width * height, width * height / 4);
			Array.Fill(frame, v, width * height * 5 / 4, width * height / 4);
			return frame;
		}

		internal static void Hand(FacePaintManager manager, byte[] frame, int width, int height)
		{
			// Pinning stops the array from moving while the manager reads through the pointer. The
			// handle is freed as soon as the call returns, so the data cannot be read afterwards.
			var pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
			try
			{
				manager.ProcessVideoSample(pin.AddrOfPinnedObject(), IImage.Format.YUV_IYUV, width, height);
			}
			finally
			{
				pin.Free();
			}
		}

		static SKColor CentrePixel(Android.Graphics.Bitmap bitmap)
		{
			using (var png = new MemoryStream())
			{
				// The Android bitmap is encoded to PNG and decoded with SkiaSharp to read one
				// pixel.
				Assert.True(bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, png));
				using (var decoded = SKBitmap.Decode(png.ToArray()))
					return decoded.GetPixel(decoded.Width / 2, decoded.Height / 2);
			}
		}

		[Fact]
		public void FrameComesOutAsFacePaintFrameWithTheInputsSizeAndPicture()
		{
			var manager = new FacePaintManagerInternal("licence");
			manager.Start();
			var sizes = new List<(int, int)>();
			var centres = new List<SKColor>();
			manager.FrameAvailable = frame =>
			{
				sizes.Add((frame.NativeImage.Width, frame.NativeImage.Height));
				centres.Add(CentrePixel(frame.NativeImage));
				// Image holds four bytes per pixel.
				Assert.Equal(frame.Width * frame.Height * 4, frame.Image.GetLength());
			};

			// A 640x480 camera picture turned to portrait, then the same camera in landscape.
			Hand(manager, I420(480, 640, 81, 90, 240), 480, 640);
			Hand(manager, I420(640, 480, 41, 240, 110), 640, 480);

			Assert.Equal(new[] { (480, 640), (640, 480) }, sizes);
			Assert.True(centres[0].Red > 200 && centres[0].Blue < 60, "first frame is red: " + centres[0]);
			Assert.True(centres[1].Blue > 200 && centres[1].Red < 60, "second frame is blue: " + centres[1]);
		}

		[Fact]
		public void FrameReturnsToThePoolOnlyWhenItsLastReferenceIsReleased()
		{
			var manager = new FacePaintManagerInternal("licence");
			manager.Start();
			var seen = new List<FacePaintFrame>();
			bool keep = true;
			manager.FrameAvailable = frame =>
			{
				seen.Add(frame);
				// addRef keeps the frame out of the pool after the handler returns.
				if (keep)
					frame.addRef();
			};
			var picture = I420(32, 24, 128, 128, 128);

			Hand(manager, picture, 32, 24);
			var kept = seen[0];
			keep = false;
			Hand(manager, picture, 32, 24);
			Hand(manager, picture, 32, 24);

			// The kept frame is still referenced, so the next outputs use another frame, which goes
			// back to the pool after each handler and is handed out again.
			Assert.NotSame(kept, seen[1]);
			Assert.Same(seen[1], seen[2]);

			kept.release();
			keep = true;
			Hand(manager, picture, 32, 24);
			Hand(manager, picture, 32, 24);
			// After release the pool holds kept and the other frame. Because keep is true again,
			// seen[3] stays held and seen[4] must be the other one, whichever came first.
			Assert.Contains(kept, new[] { seen[3], seen[4] });
			Assert.NotSame(seen[3], seen[4]);
		}

		[Fact]
		public void DiscardDropsTheNextTwoFrames()
		{
			var manager = new FacePaintManagerInternal("licence");
			manager.Start();
			var numbers = new List<int>();
			manager.FrameAvailable = frame => numbers.Add(frame.ImageNumber);
			var picture = I420(32, 24, 128, 128, 128);

			Hand(manager, picture, 32, 24);
			manager.DiscardInputFrameBufferFrames();
			for (int i = 0; i < 3; i++)
				Hand(manager, picture, 32, 24);

			// ImageNumber counts every input from 1: input 1 is delivered, the discard drops
			// inputs 2 and 3, and input 4 comes out.
			Assert.Equal(new[] { 1, 4 }, numbers);
		}

		[Fact]
		public void ThrottledInputStillComesThroughAfterThrottlingIsTurnedOnTwiceThenOffAndOn()
		{
			var manager = new FacePaintManagerInternal("licence");
			manager.Start();
			// Throttled frames are handled on another thread, so the test waits up to 10 seconds
			// for a number, and throttling is turned off afterwards.
			var numbers = new BlockingCollection<int>();
			manager.FrameAvailable = frame => numbers.Add(frame.ImageNumber);

			manager.SetThrottleInput(true);
			manager.SetThrottleInput(true);
			manager.SetThrottleInput(false);
			manager.SetThrottleInput(true);
			Hand(manager, I420(32, 24, 128, 128, 128), 32, 24);

			Assert.True(numbers.TryTake(out _, TimeSpan.FromSeconds(10)), "the input thread processed no frame");
			manager.SetThrottleInput(false);
		}

		/// <summary>A calibration callback that overrides only the start.</summary>
		class StartOnlyCallback : ICalibrationCallback
		{
			public int Started;

			public override void OnCalibrationStarted()
			{
				Started++;
			}
		}

		[Fact]
		public void CalibrationReachesTheRegisteredCallbackNotOneMadeLaterThatOverridesLess()
		{
			var manager = new FacePaintManagerInternal("licence");
			manager.Start();
			int started = 0, finished = 0;
			manager.CalibrationStarted = () => started++;
			manager.CalibrationFinished = () => finished++;
			// later is never registered with the manager.
			var later = new StartOnlyCallback();

			// One frame after Calibrate is enough for both the start and the finish to reach the
			// manager's handlers.
			manager.Calibrate();
			Hand(manager, I420(32, 24, 128, 128, 128), 32, 24);

			Assert.Equal((1, 1, 0), (started, finished, later.Started));
		}
	}
}
