/*
 * Checks the app's start-up in a device session against a local backend: the splash, the team
 * picker on a first start only, the free masks downloaded for the picked team, and the splash's
 * handling of an unreachable server and of a start-up message from appactions.json. Each test
 * changes backend data or state before the session starts, then follows the screens with WaitFor.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GarreRio.Tests.Jobs
{
	/// <summary>The app starts on the device and reaches the main camera screen.</summary>
	public class StartTests
	{
		const string Teams = "activity: SelreBex.GarreRio.TeamsActivity";
		const string Calibration = "activity: SelreBex.GarreRio.CalibrationActivity";
		const string Main = "activity: SelreBex.GarreRio.MainActivity";
		/// <summary>
		/// One start-up message entry that allows cancelling; the splash tests write it to
		/// appactions.json and expect its English text in a dialog.
		/// </summary>
		const string Kickoff = "[{\"_id\": \"welcome\", \"brand\": \"sports\", "
			+ "\"location\": \"startup\", \"platform\": \"android\", \"verb\": \"Message\", \"text\": {\"en\": \"Kickoff at noon\"}, "
			+ "\"allowCancel\": true, \"okAction\": \"\", \"maxDisplay\": 0}]";

		[Fact]
		public void FirstStartAsksForATeamAndTheSecondDoesNot()
		{
			using (var backend = new BackendServer()) {
				string data;
				using (var device = new DeviceSession(backend)) {
					data = device.DataDir;
					Assert.Contains("#splash_image_view image=testHome", device.Run("screen"));
					// The second image fades in, then the info shows.
					Assert.Contains("#splash_image_view image=TransitionDrawable", device.WaitFor("#splash_info_container"));

					var teams = device.WaitFor(Teams);
					Assert.Contains("\"HARBOR STATE UNIVERSITY\"", teams);
					device.Run("pick ACTIVITY_TEAMS_LIST 0");
					device.WaitFor(Calibration);

					// Every free mask of the team is in the packs folder; the pack for sale is not.
					var packs = Directory.GetFiles(Path.Combine(data, "files", "packs"), "*", SearchOption.AllDirectories).Select(Path.GetFileName);
					// Ordered by name, so the comparison does not depend on the order in which the
					// files were downloaded or listed.
					Assert.Equal(new[] { "hrb_cheeks.imbin", "hrb_roar.imbin", "hrb_stripes.imbin", "hrb_tint.imbin" }, packs.OrderBy(x => x));

					device.Run("tap closeButton");
					device.WaitFor(Main);
					Assert.Contains(Main, device.WaitFor("#LiveImageView image=bitmap"));

					// The engine got the team's first mask.
					Assert.Contains(device.LoadingMask("Harbor State", "Stripes", "hrb_stripes"), device.Log);
				}

				using (var device = new DeviceSession(backend, data)) {
					// A second start on the same data skips the team picker and opens calibration
					// over MainActivity.
					Assert.Contains("stack: MainActivity > CalibrationActivity", device.WaitFor(Calibration));
				}
			}
		}

		[Fact]
		public void ATeamPictureCutOffMidwayLeavesTheTeamToPick()
		{
			// A server that answers each request with the start of a picture and then hangs up.
			var cutOff = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 lets the system pick a free port; LocalEndpoint later gives the address that
			// goes into the league file.
			cutOff.Start();
			var answered = new SemaphoreSlim(0);
			Task.Run(async () => {
				while (true) {
					using (var client = await cutOff.AcceptTcpClientAsync()) {
						var stream = client.GetStream();
						await stream.ReadAsync(new byte[4096]);
						// The header promises 1000 bytes of body, but only three follow before the
						// connection closes, so every request for the picture ends short.
						await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\nPNG"));
					}
					// Released once per answered connection, so the test can wait until the app
					// has actually asked for the picture.
					answered.Release();
				}
			});
			try {
				using (var backend = new BackendServer()) {
					var league = Path.Combine(backend.DataDir, "leagues", "NCAAF.json");
					File.WriteAllText(league, File.ReadAllText(league).Replace("\"images/teams/hrb.png\"", "\"http://" + cutOff.LocalEndpoint + "/hrb.png\""));
					using (var device = new DeviceSession(backend)) {
						device.WaitFor(Teams);
						Assert.True(answered.Wait(20000), "the team picture was not asked for");
						// Gives the app a second to handle the cut-off download, so the pick comes
						// after the failure.
						device.Run("wait 1000");
						device.Run("pick ACTIVITY_TEAMS_LIST 0");
						device.WaitFor(Calibration);
					}
				}
			} finally {
				// Stops the listener whether or not the test passed, so the port is not left
				// listening.
				cutOff.Stop();
			}
		}

		[Fact]
		public void SplashAsksToRetryUntilTheServerAnswersThenShowsItsMessage()
		{
			using (var backend = new BackendServer()) {
				// The server is stopped before the session starts, so the splash's first request
				// fails and shows the connection message.
				backend.Stop();
				using (var device = new DeviceSession(backend)) {
					Assert.Contains("message: You must be connected to the internet", device.WaitFor("You must be connected"));
					// The server comes back with a message for this start.
					File.WriteAllText(Path.Combine(backend.DataDir, "appactions.json"), Kickoff);
					backend.Start();
					// OK on the connection message retries the request.
					device.Run("dialog OK");
					Assert.Contains("message: Kickoff at noon", device.WaitFor("Kickoff at noon"));
					device.Run("dialog Cancel");
					device.WaitFor(Teams);
				}
			}
		}

		[Fact]
		public void BackAtAMessageThatAllowsCancelGoesOnAsCancel()
		{
			using (var backend = new BackendServer()) {
				File.WriteAllText(Path.Combine(backend.DataDir, "appactions.json"), Kickoff);
				using (var device = new DeviceSession(backend)) {
					device.WaitFor("Kickoff at noon");
					// Back on a message with allowCancel set leads on to the team picker, just as
					// Cancel does.
					device.Run("back");
					device.WaitFor(Teams);
				}
			}
		}
	}
}
