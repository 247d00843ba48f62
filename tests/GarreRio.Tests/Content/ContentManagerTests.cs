/*
 * Runs ContentManager against a loopback HTTP server that answers fixed paths with the ContentJson
 * fixtures and in-memory zips. Because loads finish asynchronously, it waits on events with
 * ManualResetEventSlim, subscribing before each call starts. A league load ends in
 * DownloadLeagueSucceeded or DownloadLeagueFailed, and a team's manifest ends in
 * BulkDownloadContentFinished. The saved team goes through PreferencesUtils under CURRENT_TEAM,
 * and masks land in a fresh packs folder for each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Content;
using Xunit;

namespace GarreRio.Tests.Content
{
	/// <summary>
	/// The content rules: the league is ordered and split into real and other teams, the saved team
	/// comes back; a team's manifest downloads the free masks only (nothing is bought) and the team
	/// becomes current once they are on the device.
	/// </summary>
	[Collection("ContentManager")]
	public class ContentManagerTests : IDisposable
	{
		readonly LoopbackServer _Server = new LoopbackServer();
		readonly IDisposable _SportsApi;
		readonly string _PacksDir = Temp.Folder("packs");

		public ContentManagerTests()
		{
			_SportsApi = _Server.ServeSportsApi();
		}

		/// <summary>
		/// Releases this test's own server handles, then deletes the packs folder together with
		/// everything downloaded into it.
		/// </summary>
		public void Dispose()
		{
			_SportsApi.Dispose();
			_Server.Dispose();
			Directory.Delete(_PacksDir, true);
		}

		ContentManager NewContentManager()
		{
			// The second argument differs for every manager through a new Guid, and purchase
			// verification points at the loopback server.
			var products = new ProductManagerAndroid("public-key", "content-tests-" + Guid.NewGuid(), _Server.Url + "api/iap/v1/verify", "NCAAF", "secret", false);
			return new ContentManager("NCAAF", _PacksDir, products, new ContentJson.TestAppStringsFactory(), ContentManager.PurchaseLevel.Packs);
		}

		/// <summary>
		/// Both handlers are attached before LoadLeague, and succeeded is set before done, so Value
		/// is never null after a successful wait. A load that ends in neither event fails the
		/// assertion after 20 seconds.
		/// </summary>
		static bool LoadLeague(ContentManager content)
		{
			bool? succeeded = null;
			var done = new ManualResetEventSlim();
			content.DownloadLeagueSucceeded += () => { succeeded = true; done.Set(); };
			content.DownloadLeagueFailed += () => { succeeded = false; done.Set(); };
			content.LoadLeague();
			Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "league load did not end");
			return succeeded.Value;
		}

		/// <summary>
		/// The archive is opened with leaveOpen true and disposed before ToArray, because disposing
		/// writes the zip's central directory; without that the bytes would not form a complete
		/// zip.
		/// </summary>
		static byte[] Zip(string entryName)
		{
			using (var memory = new MemoryStream()) {
				using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true)) {
					var bytes = Encoding.UTF8.GetBytes("tech " + entryName);
					using (var stream = archive.CreateEntry(entryName).Open())
						stream.Write(bytes, 0, bytes.Length);
				}
				return memory.ToArray();
			}
		}

		[Fact]
		public void LeagueIsOrderedSplitAndRestoresTheSavedTeam()
		{
			_Server.Answer("/api/sports/v2/leagues/NCAAF", ContentJson.League);
			// The team is saved before the manager is built, and the league load restores it as
			// CurrentTeam.
			PreferencesUtils.SetStringPreference("CURRENT_TEAM", "team-bay");
			var content = NewContentManager();

			Assert.True(LoadLeague(content));

			Assert.Equal(new[] { "CST", "PRA" }, content.Conferences.Select(c => c.code));
			// Real teams sort by team order alone across conferences (PLT 0, HRB 1, BAY 2), even
			// though PLT's conference comes second. FAN is not real, so it goes to OtherTeams, and
			// NumTeams counts all four.
			Assert.Equal(new[] { "PLT", "HRB", "BAY" }, content.Teams.Select(t => t.code));
			Assert.Equal(new[] { "FAN" }, content.OtherTeams.Select(t => t.code));
			Assert.Equal(4, content.NumTeams);
			Assert.Equal("CST", content.Teams[1].conference.code);
			Assert.Equal("PRA", content.OtherTeams[0].conference.code);
			Assert.Equal("team-bay", content.CurrentTeam.id);
			Assert.Equal("Game face on!", content.AppStrings.shareCaption);
		}

		[Fact]
		public void LeagueWithoutConferencesOrNotServedFails()
		{
			_Server.Answer("/api/sports/v2/leagues/NCAAF", "{\"name\":\"College Football\",\"code\":\"NCAAF\",\"conferences\":[]}");
			Assert.False(LoadLeague(NewContentManager()));

			// The base URL now leads to a path that has no registered answer, so the load fails.
			SportsBallConstants.ApiBaseUrl = _Server.Url + "api/elsewhere";
			Assert.False(LoadLeague(NewContentManager()));
		}

		[Fact]
		public void ManifestDownloadsTheFreeMasksThenMakesTheTeamCurrent()
		{
			var files = _Server.Url + "files";
			_Server.Answer("/api/sports/v2/leagues/NCAAF", ContentJson.League);
			// The manifest path is built from the league, conference and team codes.
			_Server.Answer("/api/sports/v2/NCAAF/CST/HRB/monolithic", ContentJson.Manifest(files));
			// Each pair is a mask id and the file name packed in its zip, and that name becomes
			// the mask's file name on disk.
			foreach (var mask in new[] { "m-war:war.imbin", "m-stripes:stripes.imbin", "m-tint:tint.osgb", "m-cheeks:cheeks.imbin" }) {
				var parts = mask.Split(':');
				_Server.Answer("/files/masks/" + parts[0] + ".zip", Zip(parts[1]));
				_Server.Answer("/files/thumbs/" + parts[0] + ".png", new byte[] { 1, 2, 3 });
			}
			// With no saved team, CurrentTeam is null after the league load, so the later current
			// team can only come from the manifest download.
			PreferencesUtils.SetStringPreference("CURRENT_TEAM", null);
			var content = NewContentManager();
			Assert.True(LoadLeague(content));
			Assert.Null(content.CurrentTeam);
			var harbor = content.Teams.Single(t => t.code == "HRB");

			bool? allOk = null;
			var finished = new ManualResetEventSlim();
			content.BulkDownloadContentFinished += ok => { allOk = ok; finished.Set(); };
			content.LoadManifestForTeam(harbor);
			Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "bulk download did not finish");

			Assert.True(allOk);
			Assert.Same(harbor, content.CurrentTeam);
			Assert.Equal("team-hrb", PreferencesUtils.GetStringPreference("CURRENT_TEAM", null));
			Assert.Equal("Harbor caption", content.ShareCaption);
			Assert.Equal("Harbor subject", content.ShareEmailSubject);

			var free = content.ContentPacks.Single(p => p.id == "pack-free");
			foreach (var mask in free.masks) {
				Assert.Equal(ContentStatus.Valid, mask.contentStatus);
				Assert.True(File.Exists(mask.filePath), mask.filePath);
			}
			// The path is made of the packs folder, the team name, the mask name and the zip
			// entry's name, for example Harbor State, Team Tint, tint.osgb.
			Assert.Equal(Path.Combine(_PacksDir, "Harbor State", "Team Tint", "tint.osgb"), free.masks.Single(m => m.id == "m-tint").filePath);
			Assert.Equal(Path.Combine(_PacksDir, "Harbor State", "Stripes", "stripes.imbin"), free.masks.Single(m => m.id == "m-stripes").filePath);

			// Nothing is bought: the pro pack is neither downloaded nor available.
			var war = content.FindMaskById("m-war");
			Assert.Equal(ContentStatus.Invalid, war.contentStatus);
			Assert.DoesNotContain("/files/masks/m-war.zip", _Server.Requested);
			Assert.False(Directory.Exists(Path.Combine(_PacksDir, "Harbor State", "War Paint")));
			Assert.Equal(new[] { "pack-free" }, content.GetAvailableProducts().Cast<ContentPackModel>().Select(p => p.id));
		}

		/// <summary>Loads the league, then the team's manifest; the bulk download's result, which must come.</summary>
		static bool BulkDownload(ContentManager content, string teamCode)
		{
			Assert.True(LoadLeague(content));
			bool? allOk = null;
			var finished = new ManualResetEventSlim();
			content.BulkDownloadContentFinished += ok => { allOk = ok; finished.Set(); };
			content.LoadManifestForTeam(content.Teams.Single(t => t.code == teamCode));
			Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "bulk download did not finish");
			return allOk.Value;
		}

		[Fact]
		public void BulkDownloadEndsWhenAMaskFailsOrNoMaskHasASource()
		{
			var files = _Server.Url + "files";
			_Server.Answer("/api/sports/v2/leagues/NCAAF", ContentJson.League);
			_Server.Answer("/api/sports/v2/NCAAF/CST/HRB/monolithic", ContentJson.Manifest(files));
			// BAY gets the same manifest with every source key renamed, so no mask has a source.
			_Server.Answer("/api/sports/v2/NCAAF/CST/BAY/monolithic", ContentJson.Manifest(files).Replace("\"source\"", "\"nosource\""));
			// The first free mask, Team Tint, is not served.
			_Server.Answer("/files/masks/m-cheeks.zip", Zip("cheeks.imbin"));
			_Server.Answer("/files/masks/m-stripes.zip", Zip("stripes.imbin"));
			PreferencesUtils.SetStringPreference("CURRENT_TEAM", null);

			// The others still download; the team becomes current and the failure is reported.
			var content = NewContentManager();
			Assert.False(BulkDownload(content, "HRB"));
			Assert.Equal("team-hrb", content.CurrentTeam.id);
			var free = content.ContentPacks.Single(p => p.id == "pack-free");
			Assert.Equal(ContentStatus.Invalid, free.masks.Single(m => m.id == "m-tint").contentStatus);
			Assert.True(File.Exists(free.masks.Single(m => m.id == "m-stripes").filePath));

			// No mask has a source: nothing to fetch, and the team becomes current.
			content = NewContentManager();
			// With nothing to fetch, the bulk download still finishes, reports success and sets
			// the team.
			Assert.True(BulkDownload(content, "BAY"));
			Assert.Equal("team-bay", content.CurrentTeam.id);
		}

		[Fact]
		public void LinkLocationIsWrittenWithADecimalPointWhateverTheCulture()
		{
			_Server.Answer("/api/sports/v2/NCAAF/CST/HRB/links/vu", "{\"url\":\"http://h/visit\"}");
			var culture = CultureInfo.CurrentCulture;
			// German formatting would write -87,55, but the query must still use a decimal point.
			// The culture is restored in finally so later tests are unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try {
				Assert.Equal("http://h/visit", NewContentManager().GetLinkWithLocation("CST", "HRB", "vu", -87.55, 33.21).Result);
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			// Longitude is written before latitude.
			Assert.Equal("/api/sports/v2/NCAAF/CST/HRB/links/vu?longitude=-87.55&latitude=33.21", _Server.Received.RawUrl);
		}
	}
}
