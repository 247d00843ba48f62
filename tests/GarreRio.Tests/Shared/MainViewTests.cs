/*
 * Runs the shared app code in a TestApp, with masks written as one-byte files and set straight
 * into the content manager. The engine's info log and a recorded view controller show what the app
 * did. Setting the current team loads its first mask, and swipes move between masks, wrapping at
 * both ends. The calibration manager shows progress and failure from engine callbacks and clears
 * its callback on exit.
 */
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
	/// The camera screen's masks: swipes wrap round the ends of the team's masks, and each choice
	/// reaches the face-paint engine through the app; the face scan reports the engine's progress
	/// and a failed scan leaves the app uncalibrated.
	/// </summary>
	[Collection("SharedApp")]
	public class MainViewTests
	{
		[Fact]
		public void SwipesWrapRoundTheTeamsMasksAndEachReachesTheEngine()
		{
			var app = new TestApp();
			app.Init();
			app.InitializeNotifications();
			var loaded = new List<string>();
			// The log handler and the waiter share the list, hence the lock on both sides.
			app.FacePaintManager.LogInfo += line => { lock (loaded) loaded.Add(line); };
			PreferencesUtils.SetBoolPreference("AnimatedCheers", true);

			var dir = Temp.Folder("masks");
			var pack = new ContentPackModel { productType = ProductType.Free };
			var masks = new[] { "m1", "m2", "m3" }.Select(id => {
				var file = Path.Combine(dir, id + ".imbin");
				File.WriteAllBytes(file, new byte[] { 1 });
				return new MaskModel { id = id, name = id, category = "faces", filePath = file, pack = new WeakReference(pack), triggers = new List<TriggerModel>() };
			}).ToList();
			// Categories is set through reflection, with the masks' category typed as mask beside
			// a separate animation category.
			typeof(ContentManager).GetProperty("Categories").SetValue(app.ContentManager, new List<CategoryModel> {
				new CategoryModel { id = "faces", type = "mask" }, new CategoryModel { id = "cheers", type = "animation" } });
			app.ContentManager.AllMasks.AddRange(masks);

			Action<string> reaches = id => {
				var line = "Loading mask: " + Path.Combine(dir, id + ".imbin");
				// Removing the matched line means a later wait for the same mask needs a new load,
				// as the second m1 check does.
				Wait.Until(() => { lock (loaded) return loaded.Remove(line); }, 10, () => "the engine was not given " + id);
			};

			app.ContentManager.CurrentTeam = TestApp.Team("ALA");
			reaches("m1");

			// Swiping right from the first of three masks wraps to the last.
			app.MainViewManager.OnSwipeRight();
			Assert.Equal(new[] { masks[2] }, app.MainViewManager.CurrentMasks);
			reaches("m3");
			// Swiping left from the last mask wraps back to the first.
			app.MainViewManager.OnSwipeLeft();
			Assert.Same(masks[0], app.MainViewManager.CurrentMask);
			reaches("m1");
		}

		[Fact]
		public void FaceScanShowsTheEnginesProgressAndAFailedScanLeavesTheAppUncalibrated()
		{
			var app = new TestApp();
			app.Init();
			ViewRecorder scan;
			app.CalibrationViewManager.OnEnter(ViewRecorder.Create<ICalibrationViewController>(out scan));
			Assert.Single(scan.Calls("ClearCalibrationProgress"));

			app.FacePaintManager.CalibrationStarted();
			// A reset right after the start counts as a failed scan.
			app.FacePaintManager.CalibrationReset();
			Assert.Equal("SCAN FAILED. PLEASE TRY AGAIN", scan.WaitFor("ShowCalibrationFailedMessage")[0]);
			Assert.False(app.IsCalibrated);
			Assert.Single(scan.Calls("ShowCalibartionStartedProgress"));

			app.CalibrationViewManager.OnExit();
			// OnExit clears the engine callback, so later engine events no longer reach this view.
			Assert.Null(app.FacePaintManager.CalibrationStarted);
		}
	}
}
