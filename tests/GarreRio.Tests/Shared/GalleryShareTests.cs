using System.Collections.Generic;
using System.IO;
using System.Threading;
using SelreBex.AuthenticationManagerXamarin;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ValdaLio.Content;
using SelreBex.ValdaLio.Gallery;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>
	/// Sharing: a capture goes into the local gallery once per share screen; a public share needs a screen
	/// and does not ask once the user chose "always" on that screen (asking, No and Yes: Jobs/CaptureTests);
	/// the gallery offers its three galleries.
	/// </summary>
	[Collection("SharedApp")]
	public class GalleryShareTests
	{
		static TestApp StartedApp()
		{
			var app = new TestApp();
			app.InitializeManagers();
			app.ContentManager.CurrentTeam = TestApp.Team("ALA");
			app.MainViewManager.CurrentMasks = new List<MaskModel> { new MaskModel { id = "m1" } };
			return app;
		}

		[Fact]
		public void CaptureIsSavedToTheLocalGalleryOncePerShareScreen()
		{
			var app = StartedApp();
			ViewRecorder share, age;
			app.ShareViewManager.OnCreate();
			app.ShareViewManager.OnEnter(ViewRecorder.Create<IShareViewController>(out share), ViewRecorder.Create<IAgeVerificationView>(out age));
			var saved = app.GalleryManager.LocalGalleryItems.Count;

			var capture = Temp.Jpeg();
			app.ShareViewManager.OnShareButtonTapped(GalleryMediaType.Image, capture);
			app.ShareViewManager.OnShareButtonTapped(GalleryMediaType.Image, capture);
			Assert.Equal(2, share.Calls("ShowNativeShareView").Count);
			Assert.Equal(saved + 1, app.GalleryManager.LocalGalleryItems.Count);
			var item = app.GalleryManager.LocalGalleryItems[0];
			Assert.Equal("ALA-id", item.Team);
			Assert.Equal(new List<string> { "m1" }, item.MaskIds);

			// A capture that cannot be saved is not shared.
			app.ShareViewManager.OnCreate();
			app.ShareViewManager.OnShareButtonTapped(GalleryMediaType.Image, capture + ".gone");
			Assert.Single(share.Calls("ShowSaveLocalGalleryFailedMessage"));
			Assert.Equal(2, share.Calls("ShowNativeShareView").Count);
			app.ShareViewManager.OnExit();
		}

		[Fact]
		public void APublicShareWhoseLocalSaveFailedSavesOnTheNextTap()
		{
			var app = StartedApp();
			ViewRecorder share, age;
			app.ShareViewManager.OnCreate();
			app.ShareViewManager.OnEnter(ViewRecorder.Create<IShareViewController>(out share), ViewRecorder.Create<IAgeVerificationView>(out age));
			var saved = app.GalleryManager.LocalGalleryItems.Count;

			// A video, as the gallery names files by the second and the other test may save a photo in the same one.
			var capture = Path.Combine(Temp.Folder("capture"), "capture.mp4");
			app.ShareViewManager.OnShareToPublicButtonTapped(GalleryMediaType.Video, capture);
			Assert.Single(share.Calls("ShowSaveLocalGalleryFailedMessage"));
			File.Copy(Temp.Jpeg(), capture);
			app.ShareViewManager.OnShareToPublicButtonTapped(GalleryMediaType.Video, capture);
			Assert.Single(share.Calls("ShowSaveLocalGalleryFailedMessage"));
			Assert.Equal(saved + 1, app.GalleryManager.LocalGalleryItems.Count);
			app.ShareViewManager.OnExit();
		}

		[Fact]
		public void LocalTryOnWithoutKnownMasksOrWhoseTeamFailsToLoadLeavesTheMasksAsTheyAre()
		{
			// The sports API answers 404.
			using (var server = new LoopbackServer())
			using (server.ServeSportsApi()) {
				var app = StartedApp();
				var ala = app.ContentManager.CurrentTeam;
				app.ContentManager.Conferences.Add(ala.conference);
				TestApp.Team("LSU", ala.conference);
				ViewRecorder gallery, age;
				app.GalleryViewManager.OnEnter(ViewRecorder.Create<IGalleryViewController>(out gallery), ViewRecorder.Create<IAgeVerificationView>(out age));

				// The team's content no longer holds the post's mask: on to the face scan with the masks as they were.
				app.GalleryViewManager.OnLocalTryOnButtonTapped(new LocalGalleryItem { Team = "ALA-id", MaskIds = new List<string> { "gone" } });
				Assert.Single(gallery.Calls("ShowCalibrationView"));
				Assert.Equal("m1", Assert.Single(app.MainViewManager.CurrentMasks).id);

				// Another team whose content is not found: an error, and a later download does not try the post on.
				app.GalleryViewManager.OnLocalTryOnButtonTapped(new LocalGalleryItem { Team = "LSU-id", MaskIds = new List<string> { "gone" } });
				Assert.Equal("Error loading content.", gallery.WaitFor("ShowToastOverlay")[0]);
				app.ContentManager.BulkDownloadContentFinished?.Invoke(true);
				var done = new ManualResetEventSlim();
				MiscUtils.RunOnUIThread(done.Set);
				Assert.True(done.Wait(10000));
				Assert.Single(gallery.Calls("ShowCalibrationView"));
				app.GalleryViewManager.OnExit();
			}
		}

		[Fact]
		public void PublicUploadNeedsAScreenAndAfterAlwaysDoesNotAsk()
		{
			var app = StartedApp();
			var item = new LocalGalleryItem { MediaType = GalleryMediaType.Image, Team = "ALA-id" };
			var results = new List<bool>();

			// No screen to ask on: the upload does not happen.
			app.GalleryViewManager.VerifyAndUpload(SharedFrom.GalleryPublicShare, item, results.Add);
			Assert.Equal(new[] { false }, results);

			// "Always" chosen earlier on this screen: no question, and (no age prompt in this edition) on to the sign-in.
			ViewRecorder gallery, age;
			var view = ViewRecorder.Create<IGalleryViewController>(out gallery);
			var alwaysKey = view.GetType().Name + "AlwaysShareRemotely";
			PreferencesUtils.SetBoolPreference(alwaysKey, true);
			app.GalleryViewManager.OnEnter(view, ViewRecorder.Create<IAgeVerificationView>(out age));
			app.GalleryViewManager.VerifyAndUpload(SharedFrom.GalleryPublicShare, item, results.Add);
			Assert.Empty(gallery.Calls("ShowShareRemotelyPrompt"));
			Assert.Equal("Authenticating", gallery.Calls("ShowProgressOverlay")[0][0]);
			gallery.WaitFor("ShowAuthUI");
			Assert.Empty(age.Calls("PromptUserForAge"));
			PreferencesUtils.SetBoolPreference(alwaysKey, false);
			app.GalleryViewManager.OnExit();
		}

		[Fact]
		public void GalleryOffersMyFanAndHallOfFameGalleriesAndReloadsOnlyOnAChange()
		{
			var app = new TestApp();
			ViewRecorder gallery, age;
			app.GalleryViewManager.OnCreate();
			app.GalleryViewManager.OnEnter(ViewRecorder.Create<IGalleryViewController>(out gallery), ViewRecorder.Create<IAgeVerificationView>(out age));
			Assert.Equal(new[] { "MY GALLERY", "FAN GALLERY", "HALL OF FAME" }, app.GalleryViewManager.GalleryThemes.Keys);
			Assert.True(app.GalleryViewManager.IsLocalGalleryTheme("MY GALLERY"));
			Assert.False(app.GalleryViewManager.IsLocalGalleryTheme("HALL OF FAME"));

			app.GalleryViewManager.OnGalleryThemeChanged("MY GALLERY").Wait();
			app.GalleryViewManager.OnGalleryThemeChanged("MY GALLERY").Wait();
			Assert.Equal(new object[] { true }, gallery.Calls("Reload").ConvertAll(a => a[0]));
			app.GalleryViewManager.OnExit();
		}
	}
}
