using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Content;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>
	/// The camera screen's masks: a new team's first mask goes on at once, swipes step through the
	/// team's masks (wrapping round), and each choice reaches the face-paint engine through the app;
	/// the face scan reports the engine's calibration and marks the app calibrated when it succeeds.
	/// </summary>
	[Collection("SharedApp")]
	public class MainViewTests
	{
		[Fact]
		public void NewTeamsFirstMaskThenEachSwipedMaskReachesTheEngine()
		{
			var app = new TestApp();
			app.Init();
			app.InitializeNotifications();
			var loaded = new List<string>();
			app.FacePaintManager.LogInfo += line => { lock (loaded) loaded.Add(line); };
			PreferencesUtils.SetBoolPreference("AnimatedCheers", true);

			var dir = Temp.Folder("masks");
			var pack = new ContentPackModel { productType = ProductType.Free };
			var masks = new[] { "m1", "m2", "m3" }.Select(id => {
				var file = Path.Combine(dir, id + ".imbin");
				File.WriteAllBytes(file, new byte[] { 1 });
				return new MaskModel { id = id, name = id, category = "faces", filePath = file, pack = new WeakReference(pack), triggers = new List<TriggerModel>() };
			}).ToList();
			var cheer = new MaskModel { id = "c1", category = "other", filePath = masks[0].filePath, pack = new WeakReference(pack) };
			typeof(ContentManager).GetProperty("Categories").SetValue(app.ContentManager, new List<CategoryModel> {
				new CategoryModel { id = "faces", type = "mask" }, new CategoryModel { id = "cheers", type = "animation" } });
			app.ContentManager.AllMasks.AddRange(masks);
			app.ContentManager.AllMasks.Add(cheer);

			Action<string> reaches = id => {
				var line = "Loading mask: " + Path.Combine(dir, id + ".imbin");
				Wait.Until(() => { lock (loaded) return loaded.Remove(line); }, 10, () => "the engine was not given " + id);
			};

			app.ContentManager.CurrentTeam = TestApp.Team("ALA");
			Assert.Equal(new[] { "m1", "m2", "m3" }, app.MainViewManager.AllMasks.Select(m => m.id));
			Assert.Same(masks[0], app.MainViewManager.CurrentMask);
			reaches("m1");

			app.MainViewManager.OnSwipeLeft();
			Assert.Equal(new[] { masks[1] }, app.MainViewManager.CurrentMasks);
			reaches("m2");
			app.MainViewManager.OnSwipeRight();
			app.MainViewManager.OnSwipeRight();
			Assert.Same(masks[2], app.MainViewManager.CurrentMask);
			reaches("m1");
			reaches("m3");
		}

		[Fact]
		public void FaceScanShowsTheEnginesProgressAndMarksTheAppCalibratedOnSuccess()
		{
			var app = new TestApp();
			app.Init();
			ViewRecorder scan;
			app.CalibrationViewManager.OnEnter(ViewRecorder.Create<ICalibrationViewController>(out scan));
			Assert.Single(scan.Calls("ClearCalibrationProgress"));

			app.FacePaintManager.CalibrationStarted();
			app.FacePaintManager.CalibrationReset();
			Assert.Equal("SCAN FAILED. PLEASE TRY AGAIN", scan.WaitFor("ShowCalibrationFailedMessage")[0]);
			Assert.False(app.IsCalibrated);
			app.FacePaintManager.CalibrationFinished();
			Assert.True(app.IsCalibrated);
			Assert.Equal(1.5, scan.WaitFor("ShowCalibrationFinishedProgressAndAutoDismissAfterDelay")[0]);
			Assert.Single(scan.Calls("ShowCalibartionStartedProgress"));

			app.CalibrationViewManager.OnExit();
			Assert.Null(app.FacePaintManager.CalibrationStarted);
		}
	}
}
