using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>
	/// The debug screens, which only a non-Production build makes: the explorer walks the phone's data folder,
	/// opening pictures and text files and never going above it; the settings center reloads the current
	/// team's manifest and empties the app's folders (keeping them) and its preferences.
	/// </summary>
	[Collection("SharedApp")]
	public class DebugScreensTests : IDisposable
	{
		// Delete all data empties the data folder, so the test has one of its own: the files of the other tests in
		// this process, and the downloader's open cache, stay.
		readonly string _DataDir = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");

		public DebugScreensTests()
		{
			Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Temp.Folder("device"));
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", _DataDir);
		}

		[Fact]
		public void ExplorerStaysInTheDataFolderAndTheSettingsCenterReloadsAndDeletesData()
		{
			var app = new TestApp();
			// As ApplicationManager makes them outside Production.
			var explorer = new AppInfoExplorerViewManager(app);
			var center = new AppInfoSettingsCenterViewManager(app);
			ViewRecorder files, settings;

			var root = FileSystemUtils.GetPublicDataPath();
			var dir = Directory.CreateDirectory(Path.Combine(root, "explorer-" + Guid.NewGuid().ToString("N"))).FullName;
			foreach (var name in new[] { "shot.JPG", "log.txt", "mask.imbin" })
				File.WriteAllText(Path.Combine(dir, name), "x");
			explorer.OnCreate();
			explorer.OnEnter(ViewRecorder.Create<IAppInfoExplorerViewController>(out files));
			Assert.Equal("/", explorer.Title);
			Assert.Contains(new KeyValuePair<string, string>("[" + Path.GetFileName(dir) + "]", dir), explorer.ExplorerItems);

			explorer.UpdatePath(dir);
			Assert.Equal("/" + Path.GetFileName(dir), explorer.Title);
			Assert.Equal(new[] { "[..]", "log.txt", "mask.imbin", "shot.JPG" }, explorer.ExplorerItems.Select(i => i.Key).OrderBy(k => k, StringComparer.Ordinal));
			foreach (var item in explorer.ExplorerItems.Skip(1).ToList())
				explorer.UpdatePath(item.Value);
			Assert.Equal(Path.Combine(dir, "shot.JPG"), files.Calls("DisplayImage").Single()[0]);
			Assert.Equal(Path.Combine(dir, "log.txt"), files.Calls("DisplayText").Single()[0]);

			// Up to the root, and no further.
			explorer.UpdatePath(explorer.ExplorerItems[0].Value);
			var rootItems = explorer.ExplorerItems;
			explorer.UpdatePath(rootItems[0].Value);
			Assert.Equal("/", explorer.Title);
			Assert.Same(rootItems, explorer.ExplorerItems);
			Assert.Equal(2, files.Calls("ReloadData").Count);
			explorer.OnExit();

			center.OnEnter(ViewRecorder.Create<IAppInfoSettingsCenterViewController>(out settings));
			using (var server = new LoopbackServer())
			using (server.ServeSportsApi()) {
				app.ContentManager.CurrentTeam = TestApp.Team("ALA");
				center.OnRefreshManifestButtonClicked();
				Assert.Equal("/api/sports/v2/NCAAF/SEC/ALA/monolithic", server.Received.Path);
			}

			// Delete all data empties the data folder and the temp folder, here a folder of the test's own.
			var temp = Temp.Folder("tmpdir");
			var made = new[] { Path.Combine(FileSystemUtils.GetPrivateDataPath(), "f"), Path.Combine(FileSystemUtils.GetCacheDir(), "c"), Path.Combine(temp, "t") };
			foreach (var path in made)
				File.WriteAllText(path, "x");
			var tmpdir = Environment.GetEnvironmentVariable("TMPDIR");
			Environment.SetEnvironmentVariable("TMPDIR", temp);
			try {
				Assert.StartsWith(temp, Path.GetTempPath());
				center.OnDeleteAllDataButtonClicked();
			} finally {
				Environment.SetEnvironmentVariable("TMPDIR", tmpdir);
			}
			Assert.All(made, path => Assert.False(File.Exists(path)));
			Assert.False(Directory.Exists(dir));
			Assert.True(Directory.Exists(root) && Directory.Exists(temp));
			Assert.Single(settings.Calls("WipeUserDefaults"));
			center.OnWipeUserDefaultsButtonClicked();
			Assert.Equal(2, settings.Calls("WipeUserDefaults").Count);
			center.OnExit();
		}
	}
}
