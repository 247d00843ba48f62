/*
 * Drives the running app in a device session against a local backend, one scenario per test. Each
 * test starts the backend, opens a session on it, reaches the camera screen and then checks the
 * screen text, the log or files the app wrote. OpenSidebarRow opens a screen from the sidebar and
 * returns what the session shows once that activity is up. Hands taps a button, waits for the
 * intent handed to another app and cancels the chooser, so the app is in front again for the next
 * tap. Tests that change backend data do it before the session starts, so the app reads the
 * changed files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace GarreRio.Tests.Jobs
{
	/// <summary>
	/// The app's own jobs on the device: about, settings, animated cheers, push, deep link, low memory and the crash report.
	/// </summary>
	public class AppTests
	{
		const string MainActivity = "activity: SelreBex.GarreRio.MainActivity";
		/// <summary>
		/// Main adds the stack line, so a match means MainActivity is alone on the activity stack,
		/// not just somewhere on it.
		/// </summary>
		const string Main = MainActivity + "\nstack: MainActivity\n";
		/// <summary>
		/// The engine's log line checked after the lowmemory command; the last test looks for it in
		/// the log and again inside the crash report.
		/// </summary>
		const string Purged = "FacePaintSDK: [Information] Texture cache purged";

		/// <summary>
		/// Taps the sidebar toggle, then the row by its text, and returns the screen as WaitFor
		/// reports it once the named activity is shown, so callers can assert on its contents.
		/// </summary>
		static string OpenSidebarRow(DeviceSession device, string row, string activity)
		{
			device.Run("tap toggleSideBarButton");
			device.Run("tap =" + row);
			return device.WaitFor("activity: SelreBex.GarreRio." + activity);
		}

		/// <summary>Taps the button and checks what the app handed to another app; the user comes back.</summary>
		static void Hands(DeviceSession device, string button, string external)
		{
			device.Run("tap " + button);
			device.WaitFor("external: " + external);
			// Cancelling the chooser returns to the app, so the next call can tap its buttons
			// again.
			device.Run("chooser cancel");
		}

		[Fact]
		public void AboutHandsItsLinksToOtherApps()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				device.PutSwipeTutorialAway();
				// The version label is read from the screen text that OpenSidebarRow returns once
				// AboutActivity is up.
				Assert.Contains("#about_text_version \"VERSION 2.0.19\"", OpenSidebarRow(device, "TERMS OF SERVICE / PRIVACY", "AboutActivity"));

				// Tell a friend: an e-mail with the team's share subject and message.
				Hands(device, "about_button_recommend", "android.intent.action.SENDTO data=mailto:?subject=My%20Harbor%20State%20game%20face"
					+ "&body=Go%20Harbor%20State!%20Made%20with%20Die-Hard%20Fan. \"Email\"");
				Hands(device, "about_button_visit", "android.intent.action.VIEW data=http://www.automaker.example/?dcp=app.gnr.HMP.hdf");
				Hands(device, "about_button_privacy_policy", "android.intent.action.VIEW data=http://www.automaker.example/global/privacy/?dcp=app.gnr.privacy.hdf");
				Hands(device, "about_button_term_of_use", "android.intent.action.VIEW data=http://www.automaker.example/global/terms-of-service/?dcp=app.gnr.terms.hdf");
				Hands(device, "about_button_imark_privacy_policy", "android.intent.action.VIEW data=http://vendor.example/privacy-policy/");

				// Rate asks first; "Rate now" opens the app's store page.
				device.Run("tap about_button_rate");
				// The rate button shows a dialog first; only its positive button hands the store
				// link out.
				Assert.Contains("title: Rate this app", device.WaitFor("dialog: AlertDialog"));
				device.Run("dialog positive");
				device.WaitFor("external: android.intent.action.VIEW data=market://details?id=com.selrebex.garrerio");
			}
		}

		[Fact]
		public void SettingsKeepCheersAndLocationOffAcrossARestart()
		{
			const string Cheers = "#settingsActivity_animatedCheersTitleSwitch";
			const string Location = "#settingsActivity_enableLocationSwitch";
			using (var backend = new BackendServer()) {
				string data;
				// The first session's data directory is kept so the second session starts on the
				// same app data, as after a restart.
				using (var device = new DeviceSession(backend)) {
					data = device.DataDir;
					device.StartOnCameraScreen();
					device.PutSwipeTutorialAway();
					var settings = OpenSidebarRow(device, "SETTINGS", "SettingsActivity");
					Assert.Contains(Cheers + " checked", settings);
					Assert.Contains(Location + " checked", settings);
					// Both switches start checked, and each is tapped once to turn it off.
					device.Run("tap settingsActivity_animatedCheersTitleSwitch");
					device.Run("tap settingsActivity_enableLocationSwitch");
				}

				// On the reused data the app starts on the calibration screen rather than the team
				// picker, since a team was already picked; closing it leads to the live camera
				// image.
				using (var device = new DeviceSession(backend, data)) {
					device.WaitFor("activity: SelreBex.GarreRio.CalibrationActivity");
					device.Run("tap closeButton");
					device.WaitFor("#LiveImageView image=bitmap");
					var settings = OpenSidebarRow(device, "SETTINGS", "SettingsActivity");
					Assert.Contains(Cheers + " unchecked", settings);
					Assert.Contains(Location + " unchecked", settings);
				}
			}
		}

		[Fact]
		public void CheersTurnedOffBeforeAnyMaskIsChosenTakeTheCheerOff()
		{
			using (var backend = new BackendServer()) {
				// The pack for sale comes first, so the camera screen starts with the cheer alone.
				var manifest = Path.Combine(backend.DataDir, "manifests", "NCAAF", "HRB.json");
				var json = JsonNode.Parse(File.ReadAllText(manifest));
				// Single throws unless exactly one pack has this id, so a changed manifest fails
				// here rather than later in the test.
				json["contentPacks"].AsArray().Single(p => (string)p["_id"] == "hrb-pack-pro")["order"] = 0;
				File.WriteAllText(manifest, json.ToJsonString());
				using (var device = new DeviceSession(backend)) {
					device.StartOnCameraScreen();
					device.PutSwipeTutorialAway();
					OpenSidebarRow(device, "SETTINGS", "SettingsActivity");
					device.Run("tap settingsActivity_animatedCheersTitleSwitch");
					// The log length before going back marks where WaitForLog starts reading, so
					// an earlier "Masks cleared" line cannot satisfy it.
					var from = device.Log.Length;
					device.Run("back");
					Assert.Contains(Main, device.WaitFor("#captureButton"));
					device.WaitForLog(from, "Masks cleared");
				}
			}
		}

		[Fact]
		public void SwipeUpShowsTheCheerHintAndTheTriggerHidesIt()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				device.PutSwipeTutorialAway();
				// The hint that may greet the camera screen goes with the trigger too.
				device.Run("trigger mouthopen_start");
				// The first trigger removes any hint, so the label's absence here shows that the
				// later swipe is what brings it.
				Assert.DoesNotContain("#animated_cheer_title_label", device.Run("screen"));

				device.Run("swipe LiveImageView up");
				var hint = device.WaitFor("#animated_cheer_title_label \"Roar\"");
				Assert.Contains("#animated_cheer_text_label \"Open your mouth to start the cheer\"", hint);

				device.Run("trigger mouthopen_start");
				// The second trigger removes the whole overlay, title and text together.
				Assert.DoesNotContain("#animated_cheer_overlay", device.Run("screen"));
			}
		}

		[Fact]
		public void PushTokenIsRegisteredWithTheTeamAndAMessageBringsTheAppBack()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();

				// The backend holds the phone's token with the picked team.
				var devices = Path.Combine(backend.DataDir, "devices.json");
				// Polls until the backend's devices file exists and names the team, failing with
				// the given message if that does not happen in time; registration comes some time
				// after start-up, not at a fixed moment.
				Wait.Until(() => File.Exists(devices) && File.ReadAllText(devices).Contains("\"team-hrb\""), 20, () => "no device registered with the team");
				// Single asserts that the backend holds exactly one device entry; its value is the
				// registration.
				var registered = JsonNode.Parse(File.ReadAllText(devices)).AsObject().Single().Value;
				Assert.Equal("android", (string)registered["platform"]);
				Assert.Equal("team-hrb", (string)registered["properties"]["teamId"]);
				// The token must be one that the device's own token file holds, so the
				// registration carries the token the phone was given.
				Assert.Contains((string)registered["token"], File.ReadAllText(Path.Combine(device.DataDir, "gms", "instance_id_tokens.txt")));

				// A message while the app is in the background is a notification; opening it brings the camera screen back.
				device.Run("home");
				device.Run("push {\"message\": \"Kickoff at noon\"}");
				// With the app at home, the message shows as a notification under the app's name.
				Assert.Contains("notification 1: \"GarreRio\" \"Kickoff at noon\"", device.Run("screen"));
				device.Run("notification");
				var screen = device.WaitFor("#LiveImageView image=bitmap");
				Assert.Contains(Main, screen);
				// Opening the notification also removes it.
				Assert.DoesNotContain("notification 1:", screen);
			}
		}

		[Fact]
		public void ALinkInTheAppsSchemeBringsTheRunningAppBack()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				device.Run("home");
				// The intent comes from outside the app; Main then confirms that only MainActivity
				// is on the stack, so no second copy was started.
				device.Run("intent android.intent.action.VIEW garrerio://x");
				Assert.Contains(Main, device.WaitFor("#LiveImageView image=bitmap"));
			}
		}

		[Fact]
		public void LowMemoryPurgesTheTextureCacheAndACrashLeavesAReportWithTheLog()
		{
			using (var backend = new BackendServer()) {
				// A team picture whose link is not http: its download ends the app.
				var league = Path.Combine(backend.DataDir, "leagues", "NCAAF.json");
				// The replacement must match the quoted image path exactly; if the league file
				// lacks it, nothing changes and the crash never comes.
				File.WriteAllText(league, File.ReadAllText(league).Replace("\"images/teams/hrb.png\"", "\"ftp://127.0.0.1/hrb.png\""));
				using (var device = new DeviceSession(backend)) {
					// The purge line is absent before the command, so its later presence comes
					// from lowmemory alone.
					Assert.DoesNotContain(Purged, device.Log);
					device.Run("lowmemory");
					Assert.Contains(Purged, device.Log);

					// The crash ends the app, so the next command throws and its message names the
					// exception.
					var crash = Assert.Throws<InvalidOperationException>(() => device.Run("waitfor CalibrationActivity"));
					Assert.Contains("crash: NotSupportedException", crash.Message);
					// The crash reporter's report holds the exception and, as the app's listener describes it, the app's log.
					var reports = Path.Combine(device.DataDir, "files", "HockeyApp");
					string report = null;
					// Polls because the report is written after the crash. SingleOrDefault gives
					// null while the folder is empty, and report is assigned inside the condition
					// so the failure message shows the last text read.
					Wait.Until(() => Directory.Exists(reports) && (report = Directory.GetFiles(reports).Select(File.ReadAllText).SingleOrDefault()) != null
						&& report.Contains(Purged), 10, () => "no crash report with the app's log: " + report);
					Assert.Contains("System.NotSupportedException", report);
					// The stack trace names the downloader method that the ftp link reached.
					Assert.Contains("CachedHttpDownloader.StartDownloadItem", report);
				}
			}
		}
	}
}
