using System;
using System.Collections.Concurrent;
using System.Threading;
using SelreBex.CameraManagerXamarin;
using SelreBex.FacePaintSDKXamarin;
using SelreBex.swig.FacePaintSDK;
using Xunit;

namespace GarreRio.Tests.Media
{
	// The engine's frame pool and the phone's cameras are shared: one test at a time.
	[Collection("FacePaint")]
	public class CameraManagerTests
	{
		/// <summary>
		/// Camera frames go through the engine as ApplicationManagerAndroid wires them; returns the
		/// size of a painted frame's bitmap once the camera has settled.
		/// </summary>
		static (int, int) FirstPaintedFrame(CameraManager camera, FacePaintManager engine, Action start)
		{
			var sizes = new BlockingCollection<(int, int)>();
			camera.VideoSampleAvailable = (sample, width, height, format) =>
				engine.ProcessVideoSample(sample, IImage.Format.YUV_IYUV, width, height);
			engine.FrameAvailable = frame => sizes.TryAdd((frame.NativeImage.Width, frame.NativeImage.Height));
			start();
			// Frames the previous camera had already handed over may still be on their way.
			Thread.Sleep(300);
			(int, int) size;
			while (sizes.TryTake(out size))
			{
			}
			Assert.True(sizes.TryTake(out size, TimeSpan.FromSeconds(10)), "no frame came through the engine");
			return size;
		}

		[Fact]
		public void PortraitPhoneTurnsEachCamerasLandscapeFramesUpright()
		{
			var engine = new FacePaintManagerInternal("licence");
			engine.Start();
			var camera = new CameraManager(new CameraManager.CameraSettings());
			try
			{
				// The selfie camera, as the app starts it: the largest preview within 640x480,
				// turned by the sensor's 270 degrees into a portrait frame.
				var front = FirstPaintedFrame(camera, engine, () => camera.StartPreviewing((int)CameraManager.CameraMode.FACE_TRACKING));
				Assert.Equal(CameraManager.CameraDirection.Front, camera.GetCurrentCameraDirection());
				Assert.Equal((480, 640), front);
				Assert.Equal((480, 640), (camera.CurrentWidth, camera.CurrentHeight));

				// The back camera's sensor sits at 90 degrees: it comes out portrait too.
				var back = FirstPaintedFrame(camera, engine, camera.ToggleCamera);
				Assert.Equal(CameraManager.CameraDirection.Back, camera.GetCurrentCameraDirection());
				Assert.Equal((480, 640), back);
			}
			finally
			{
				camera.StopPreviewing();
				engine.FrameAvailable = null;
			}
		}
	}
}
