using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace GarreRio.Tests.Jobs
{
	/// <summary>The camera screen: its live frames and the camera toggle, the team's masks, and the face scan.</summary>
	public class CameraTests
	{
		const string Teams = "activity: SelreBex.GarreRio.TeamsActivity";
		const string Calibration = "activity: SelreBex.GarreRio.CalibrationActivity";
		const string Masks = "activity: SelreBex.GarreRio.MasksActivity";
		const string Main = "activity: SelreBex.GarreRio.MainActivity";

		[Fact]
		public void FramesComeFromTheOtherCameraAfterTheToggle()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				Assert.Contains("#LiveImageView image=bitmap", device.StartOnCameraScreen());
				device.PutSwipeTutorialAway();

				// The switched camera asks for a new face scan, over the new camera's frames.
				device.Run("tap toggleCameraButton");
				device.Run("waitfor " + Calibration);
				device.WaitFor("#LiveImageView image=bitmap");
				device.Run("tap closeButton");
				device.WaitFor(Main);

				// The app starts on the selfie camera, whose picture the phone tints red; the back camera's is blue.
				device.Run("tap captureButton");
				device.WaitFor("activity: SelreBex.GarreRio.ShareActivity");
				using (var photo = SKBitmap.Decode(Path.Combine(device.DataDir, "cache", "Temp.jpg"))) {
					var pixels = photo.Pixels;
					Assert.True(pixels.Average(p => p.Blue) > pixels.Average(p => p.Red) + 20, "the snapshot is not from the back camera");
				}
			}
		}

		[Fact]
		public void MasksScreenListsTheTeamsMasksAndOnlyFreeOnesReachTheEngine()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				var from = device.Log.Length;
				device.Run("swipe LiveImageView left");
				device.WaitForLog(from, device.LoadingMask("Harbor State", "Cheek Logos", "hrb_cheeks"));

				// The team's face masks: two free, two for sale.
				device.Run("tap masksButton");
				Assert.Contains("#masksActivity_gridView rows=0..3/4", device.WaitFor(Masks));
				from = device.Log.Length;
				device.Run("pick masksActivity_gridView 0");
				device.WaitFor(Main);
				device.WaitForLog(from, device.LoadingMask("Harbor State", "Stripes", "hrb_stripes"));

				// A mask for sale is neither applied nor downloaded; the camera keeps the mask it had.
				device.Run("tap masksButton");
				device.WaitFor(Masks);
				from = device.Log.Length;
				device.Run("pick masksActivity_gridView 2");
				device.WaitFor(Main);
				device.WaitForLog(from, device.LoadingMask("Harbor State", "Stripes", "hrb_stripes"));
				Assert.DoesNotContain("hrb_warpaint.imbin", device.Log.Substring(from));
				var packs = Directory.GetFiles(Path.Combine(device.DataDir, "files", "packs"), "*", SearchOption.AllDirectories).Select(Path.GetFileName);
				Assert.Equal(new[] { "hrb_cheeks.imbin", "hrb_roar.imbin", "hrb_stripes.imbin", "hrb_tint.imbin" }, packs.OrderBy(x => x));
			}
		}

		[Fact]
		public void AfterAScanATeamChangeNoLongerOpensCalibration()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.WaitFor(Teams);
				device.Run("pick ACTIVITY_TEAMS_LIST 0");
				device.WaitFor(Calibration);
				// The scan finishes on the engine's next frame and the screen closes itself.
				device.Run("tap scanButton");
				device.WaitFor(Main);

				var from = device.Log.Length;
				device.Run("swipe drawerLayout right");
				device.Run("tap sidebarButton[0]");
				device.WaitFor(Teams);
				device.Run("pick ACTIVITY_TEAMS_LIST 1");
				Assert.Contains("stack: MainActivity\n", device.WaitFor(Main));
				device.WaitForLog(from, device.LoadingMask("Bayview", "Stripes", "bay_stripes"));
			}
		}
	}

	/// <summary>The sidebar of the camera screen: its rows, and a team chosen there.</summary>
	public class SidebarTests
	{
		const string Main = "activity: SelreBex.GarreRio.MainActivity";

		[Fact]
		public void EachRowOpensItsScreenAndBackReturns()
		{
			var rows = new[] {
				("CHOOSE A TEAM", "activity: SelreBex.GarreRio.TeamsActivity"),
				("SCAN YOUR FACE", "activity: SelreBex.GarreRio.CalibrationActivity"),
				("MY GALLERY", "CustomFontButtonView \"MY GALLERY\""),
				("FAN GALLERY / HALL OF FAME", "CustomFontButtonView \"HALL OF FAME\""),
				("SETTINGS", "activity: SelreBex.GarreRio.SettingsActivity"),
				("TERMS OF SERVICE / PRIVACY", "activity: SelreBex.GarreRio.AboutActivity"),
			};
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				for (int i = 0; i < rows.Length; i++) {
					device.Run("swipe drawerLayout right");
					var labels = device.Run("screen").Split('\n').Where(l => l.Contains("#sidebarButton"));
					Assert.Equal(rows.Select(r => "#sidebarButton \"" + r.Item1 + "\""), labels.Select(l => l.Substring(l.IndexOf('#'))));
					device.Run("tap sidebarButton[" + i + "]");
					device.WaitFor(rows[i].Item2);
					// Back while a screen still loads goes to its progress overlay.
					device.Run("waitgone hud:");
					device.Run("back");
					Assert.Contains("stack: MainActivity\n", device.WaitFor(Main));
				}
			}
		}

		[Fact]
		public void ATeamChosenFromTheSidebarBringsItsFreeMasksToTheCamera()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				var from = device.Log.Length;
				device.Run("swipe drawerLayout right");
				device.Run("tap sidebarButton[0]");
				Assert.Contains("\"BAYVIEW COLLEGE\"", device.WaitFor("activity: SelreBex.GarreRio.TeamsActivity"));
				device.Run("pick ACTIVITY_TEAMS_LIST 1");
				// Still without a face scan, the new team opens calibration first.
				device.WaitFor("activity: SelreBex.GarreRio.CalibrationActivity");
				device.Run("tap closeButton");
				device.WaitFor(Main);

				var packs = Directory.GetFiles(Path.Combine(device.DataDir, "files", "packs", "Bayview"), "*", SearchOption.AllDirectories).Select(Path.GetFileName);
				Assert.Equal(new[] { "bay_cheeks.imbin", "bay_roar.imbin", "bay_stripes.imbin", "bay_tint.imbin" }, packs.OrderBy(x => x));
				device.WaitForLog(from, device.LoadingMask("Bayview", "Stripes", "bay_stripes"));
			}
		}
	}
}
