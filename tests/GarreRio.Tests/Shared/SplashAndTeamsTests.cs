using System;
using System.Linq;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.ValdaLio.Content;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>
	/// Start-up and team choice: the splash closes only when its two intro images have shown and the
	/// league (and a lone team's content) is in, and offers a retry when a download fails; the team
	/// screen downloads the picked team and closes when its content is in.
	/// </summary>
	[Collection("SharedApp")]
	public class SplashAndTeamsTests
	{
		[Fact]
		public void SplashClosesOnlyAfterBothIntroImagesAndTheLeagueDownload()
		{
			var app = new TestApp();
			ViewRecorder splash;
			app.SplashViewManager.OnEnter(ViewRecorder.Create<ISplashViewController>(out splash));

			// The start-up failing shows a fatal error.
			Assert.Equal("no network here", splash.WaitFor("ShowFatalErrorMessage")[1]);
			Assert.Single(splash.Calls("ShowDownloadProgressView"));

			// Several teams and none chosen: the league alone is enough.
			app.ContentManager.DownloadLeagueSucceeded();
			Assert.Empty(splash.Calls("Dismiss"));
			Assert.False(app.IsInitialized);

			splash.WaitFor("Dismiss");
			Assert.True(app.IsInitialized);
			Assert.Equal(new[] { 0, 1 }, splash.Calls("CycleImage").Select(a => (int)a[0]));
			Assert.All(splash.Calls("CycleImage"), a => Assert.Equal(1000, a[1]));
			app.SplashViewManager.OnExit();
		}

		[Fact]
		public void FailedLeagueOrLoneTeamDownloadOffersARetryThatLoadsTheLeagueAgain()
		{
			// The sports API answers 404.
			using (var server = new LoopbackServer())
			using (server.ServeSportsApi()) {
				var app = new TestApp();
				ViewRecorder splash;
				app.SplashViewManager.OnEnter(ViewRecorder.Create<ISplashViewController>(out splash));

				app.ContentManager.DownloadLeagueFailed();
				var message = splash.WaitFor("ShowMustBeConnectedMessage");
				Assert.Equal("You must be connected to the internet to use this app.", message[1]);

				int leagueLoads = 0;
				app.ContentManager.DownloadLeagueStarted += () => leagueLoads++;
				((Action)message[2])();
				Assert.Equal(1, leagueLoads);
				// The league is not found: the same offer comes again.
				splash.WaitFor("ShowMustBeConnectedMessage", 2);

				// A league of one team picks it and loads its content; a failure there is offered again too.
				var only = TestApp.Team("ALA");
				app.ContentManager.Teams.Add(only);
				app.ContentManager.DownloadLeagueSucceeded();
				Assert.Same(only, app.ContentManager.CurrentTeam);
				splash.WaitFor("ShowMustBeConnectedMessage", 3);
				Assert.Empty(splash.Calls("Dismiss"));
				app.SplashViewManager.OnExit();
			}
		}

		[Fact]
		public void WithSeveralTeamsAFailedTeamDownloadClearsTheTeamInsteadOfStopping()
		{
			var app = new TestApp();
			ViewRecorder splash;
			app.SplashViewManager.OnEnter(ViewRecorder.Create<ISplashViewController>(out splash));
			var ala = TestApp.Team("ALA");
			app.ContentManager.Teams.Add(ala);
			app.ContentManager.Teams.Add(TestApp.Team("LSU", ala.conference));
			app.ContentManager.CurrentTeam = app.ContentManager.Teams[1];

			app.ContentManager.BulkDownloadContentFinished(false);
			Assert.Null(app.ContentManager.CurrentTeam);
			splash.WaitFor("Dismiss");
			Assert.Empty(splash.Calls("ShowMustBeConnectedMessage"));
			app.SplashViewManager.OnExit();
		}

		[Fact]
		public void PickedTeamIsDownloadedOnceAtATimeAndTheScreenClosesWhenItsContentIsIn()
		{
			// The sports API answers 404.
			using (var server = new LoopbackServer())
			using (server.ServeSportsApi()) {
				var app = new TestApp();
				typeof(ContentManager).GetProperty("AppStrings").SetValue(app.ContentManager, new DiehardFanAppStringsModel { teamSelectText = "PICK YOUR TEAM" });
				var team = TestApp.Team("ALA");
				ViewRecorder teams;
				app.TeamsViewManager.OnEnter(ViewRecorder.Create<ITeamsViewController>(out teams));
				Assert.Equal("PICK YOUR TEAM", teams.Calls("SetTitle").Single()[0]);

				app.TeamsViewManager.OnTeamSelected(team);
				app.TeamsViewManager.OnTeamSelected(team);
				Assert.Equal("Downloading...", teams.Calls("ShowDownloadProgressView").Single()[0]);
				Assert.Equal("Downloading Files...", teams.Calls("UpdateTeamName")[0][0]);

				// Its content is not found: the failure is shown and the team can be picked again.
				teams.WaitFor("ShowDownloadFailedMessage");
				teams.WaitFor("HideDownloadProgressView");
				Assert.Empty(teams.Calls("Dismiss"));
				app.TeamsViewManager.OnTeamSelected(team);
				teams.WaitFor("ShowDownloadProgressView", 2);

				app.ContentManager.BulkDownloadContentProgress(40);
				Assert.Equal(40, teams.WaitFor("UpdateDownloadProgress")[0]);
				app.ContentManager.BulkDownloadContentFinished(true);
				teams.WaitFor("Dismiss");
				app.TeamsViewManager.OnExit();
			}
		}
	}
}
