using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace GarreRio.Tests.Jobs
{
	/// <summary>Capturing from the camera screen: a photo, a video, and sharing the capture.</summary>
	public class CaptureTests
	{
		const string Share = "activity: SelreBex.GarreRio.ShareActivity";
		const string Failed = "message: Recording has failed.";

		/// <summary>A first start to the camera screen, with the swipe tutorial (which ignores capture taps) put away.</summary>
		static void StartReadyToCapture(DeviceSession device)
		{
			device.StartOnCameraScreen();
			device.PutSwipeTutorialAway();
		}

		[Fact]
		public void PhotoOpensTheShareScreenWithTheSnapshot()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				StartReadyToCapture(device);
				var photo = Path.Combine(device.DataDir, "cache", "Temp.jpg");
				Assert.False(File.Exists(photo));

				device.Run("tap captureButton");
				var share = device.WaitFor(Share);
				Assert.Contains("#share_snapshot_view image=bitmap", share);
				Assert.DoesNotContain("#replay_button", share);
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(photo).Take(2));
			}
		}

		[Fact]
		public void VideoRecordsWhileHeldAndTheReplayShowsItsLengthATooShortPressFails()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				StartReadyToCapture(device);

				// Let go as the long press fires, before a frame reaches the recorder: no video. Both lines go to the
				// phone at once (an empty line, which it ignores, reads the second answer). A press that still catches
				// a frame makes a very short video instead, so that one is left and the press tried again.
				for (var tries = 1; ; tries++) {
					device.Run("longpress captureButton\nrelease captureButton");
					device.Run("");
					device.Run("waitgone #recordingTimerLabel");
					var screen = device.Run("screen");
					if (screen.Contains(Failed) || tries == 5) {
						Assert.Contains(Failed, screen);
						break;
					}
					device.WaitFor(Share);
					device.Run("tap share_back_button");
					device.WaitFor("activity: SelreBex.GarreRio.MainActivity");
				}
				device.Run("dialog OK");

				// Held for two seconds on the recording timer.
				device.Run("longpress captureButton");
				Assert.Contains("#recordingTimerLabel \"0:00 / 0:15\"", device.Run("screen"));
				device.WaitFor("#recordingTimerLabel \"0:02 / 0:15\"");
				device.Run("release captureButton");
				Assert.Contains("#replay_button", device.WaitFor(Share));
				Assert.True(new FileInfo(Path.Combine(device.DataDir, "cache", "Temp.mp4")).Length > 0);

				device.Run("tap replay_button");
				// The label shows the video's length once the player has opened it.
				Assert.Matches("#share_replay_timer_label \"0:0[0-2] / 0:02\"", device.WaitFor(" / 0:02\""));
			}
		}

		[Fact]
		public void ShareGoesThroughTheChooserAndToThePublicGalleryAfterNoThenYes()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				StartReadyToCapture(device);
				device.Run("tap captureButton");
				device.WaitFor(Share);

				// Native share: the app's own chooser, then the picked app gets the capture.
				device.Run("tap share_button");
				Assert.Contains("title: Share to...", device.Run("screen"));
				device.Run("dialog 1");
				Assert.Contains("external: android.intent.action.SEND type=image/* package=com.google.android.gm", device.Run("screen"));
				var handedOn = Directory.GetFiles(Path.Combine(device.DataDir, "sdcard"), "IMG_*.jpg", SearchOption.AllDirectories);
				Assert.Equal(File.ReadAllBytes(Path.Combine(device.DataDir, "cache", "watermarked.jpg")), File.ReadAllBytes(Assert.Single(handedOn)));
				device.Run("chooser ok");
				Assert.Contains("#share_success_title_label \"Shared!\"", device.WaitFor("#share_success_container"));
				device.Run("back");
				device.WaitFor("#share_public_button");

				// Public gallery: No uploads nothing.
				var items = Path.Combine(backend.DataDir, "gallery", "items.json");
				var before = File.ReadAllText(items);
				device.Run("tap share_public_button");
				device.WaitFor("title: Join the Fan Gallery!");
				device.Run("tap publicShareConfirmationNoButton");
				device.Run("waitgone Join the Fan Gallery!");
				Assert.Equal(before, File.ReadAllText(items));

				// Yes: the user is signed in and the capture, saved once in the phone's gallery, is uploaded.
				device.Run("tap share_public_button");
				device.Run("tap publicShareConfirmationOkButton");
				device.WaitFor("hud: image success \"Successfully Uploaded\"");
				var after = JsonNode.Parse(File.ReadAllText(items)).AsArray();
				Assert.Equal(JsonNode.Parse(before).AsArray().Count + 1, after.Count);
				var item = after.Last();
				var user = JsonNode.Parse(File.ReadAllText(Path.Combine(device.DataDir, "accounts", "signin.json")));
				Assert.Equal(user["id"].ToString(), item["userID"].ToString());
				Assert.Equal("team-hrb", item["team"].ToString());
				Assert.Equal(File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(device.DataDir, "Gallery"), "*.jpg"))),
					File.ReadAllBytes(Path.Combine(backend.DataDir, "files", item["file"].ToString())));
			}
		}
	}
}
