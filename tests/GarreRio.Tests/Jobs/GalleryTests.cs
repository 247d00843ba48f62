using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace GarreRio.Tests.Jobs
{
	/// <summary>The galleries: my gallery holds the shared captures; the fan gallery shows what the backend holds.</summary>
	public class GalleryTests
	{
		const string Main = "activity: SelreBex.GarreRio.MainActivity";

		static JsonObject[] Items(BackendServer backend)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(backend.DataDir, "gallery", "items.json"))).AsArray().Select(n => n.AsObject()).ToArray();
		}

		[Fact]
		public void MyGalleryListsASharedCaptureThatIsPublishedUnpublishedAndDeleted()
		{
			using (var backend = new BackendServer())
			using (var device = new DeviceSession(backend)) {
				device.StartOnCameraScreen();
				device.PutSwipeTutorialAway();
				device.Run("tap captureButton");
				device.WaitFor("#share_snapshot_view image=bitmap");
				device.Run("tap share_button");
				device.WaitFor("title: Share to...");
				device.Run("dialog cancel");
				device.Run("tap share_back_button");
				device.WaitFor(Main);

				device.Run("tap toggleSideBarButton");
				device.Run("tap =MY GALLERY");
				var saved = Path.GetFileName(Directory.GetFiles(Path.Combine(device.DataDir, "Gallery"), "*.jpg").Single());
				Assert.Contains("#GalleryListView rows=0..0/1", device.WaitFor("#view_gallery_item_image image=" + saved));

				// Publish: the prompt's Yes signs in and uploads the capture, owned by the signed-in user.
				device.Run("tap view_gallery_item_action_button");
				device.Run("tap GalleryActions_PublicGalleryShare");
				device.WaitFor("title: Join the Fan Gallery!");
				device.Run("tap publicShareConfirmationOkButton");
				device.WaitFor("title: Location Services Required");
				device.Run("dialog Okay");
				device.WaitFor("#GalleryActions_PublicGalleryRemove \"Remove from gallery\"");
				var item = Items(backend).Single(i => ((string)i["file"]).EndsWith("/" + saved));
				Assert.True((bool)item["visible"]);
				Assert.Equal("team-hrb", (string)item["team"]);
				Assert.Contains("\"" + (string)item["userID"] + "\"", File.ReadAllText(Path.Combine(device.DataDir, "accounts", "signin.json")));

				// Unpublish: hidden on the backend after its prompt.
				device.Run("waitgone hud:");
				device.Run("tap GalleryActions_PublicGalleryRemove");
				device.WaitFor("message: Are you sure you want to remove from the public gallery?");
				device.Run("dialog Yes");
				device.WaitFor("#GalleryActions_PublicGalleryShare \"Share to gallery\"");
				Assert.False((bool)Items(backend).Single(i => (string)i["_id"] == (string)item["_id"])["visible"]);

				// Delete: after its prompt the gallery is empty, on screen and in the phone's files.
				device.Run("waitgone hud:");
				device.Run("tap GalleryActions_LocalDelete");
				device.WaitFor("message: Do you want to delete this post?");
				device.Run("dialog Yes");
				device.WaitFor("#EmptyGalleryLabel \"Your gallery is empty\"");
				Assert.Empty(Directory.GetFiles(Path.Combine(device.DataDir, "Gallery")));
			}
		}

		/// <summary>The backend's fan gallery, newest first: "Harbor 1", "Bayview", "Harbor 2" to "Harbor 13", 12 to a page; the name is the item's place.</summary>
		static void SeedFanGallery(BackendServer backend)
		{
			var names = new[] { "Harbor 1", "Bayview" }.Concat(Enumerable.Range(2, 12).Select(n => "Harbor " + n)).ToArray();
			var items = new JsonArray(names.Select((name, n) => (JsonNode)new JsonObject {
				["_id"] = "fan" + n, ["name"] = "photo.png", ["userID"] = "1000000002", ["team"] = name == "Bayview" ? "team-bay" : "team-hrb",
				["masks"] = new JsonArray("hrb-cheeks"), ["privacy"] = false, ["visible"] = true, ["tags"] = new JsonArray("FanGallery"),
				["likers"] = new JsonArray(), ["flaggers"] = new JsonArray(), ["mediaType"] = "image", ["file"] = "gallery/5f1a00000000000000000001/photo.png",
				["width"] = 48, ["height"] = 64, ["dateCreated"] = $"2026-10-{30 - n:00}T00:00:00Z", ["dateModified"] = "2026-10-01T00:00:00Z", ["geoLocation"] = name,
			}).ToArray());
			File.WriteAllText(Path.Combine(backend.DataDir, "gallery", "items.json"), items.ToJsonString());
			File.WriteAllText(Path.Combine(backend.DataDir, "settings.json"), "{\"galleryPageSize\": 12, \"flagsToHide\": 3}");
		}

		[Fact]
		public void FanGalleryPagesFiltersOpensTheListAtThePickedCellFlagsAndTriesOn()
		{
			using (var backend = new BackendServer()) {
				SeedFanGallery(backend);
				using (var device = new DeviceSession(backend)) {
					device.StartOnCameraScreen();
					device.Run("swipe drawerLayout right");
					device.Run("tap =FAN GALLERY / HALL OF FAME");
					// The first page, then the next one at the end of the grid.
					device.WaitFor("#GalleryGridView rows=0..7/12");
					device.Run("swipe GalleryGridView up");
					Assert.Matches(@"#GalleryGridView rows=\d+\.\.\d+/14\n", device.WaitFor("/14"));

					// The team filter: the team's gallery picture, then its 12 newest.
					device.Run("tap TeamFilterButton");
					device.Run("pick TeamsListView 0");
					Assert.Contains("#TeamFilterButton \"HARBOR STATE UNIVERSITY", device.WaitFor("#GalleryGridView rows=0..7/13"));

					// The third cell opens the fan list at the team's second item.
					device.Run("pick GalleryGridView 2");
					var list = device.WaitFor("#fragment_gallery_list_view rows=1..");
					Assert.Matches("#fragment_gallery_list_view rows=1\\.\\.\\d+/12\\n[^\"]*\"Harbor 2\"", list);

					// Flag: No leaves the item alone, Yes counts on the backend and closes the actions.
					device.Run("tap view_gallery_item_action_button");
					device.Run("tap GalleryActions_RemoteFlag");
					device.WaitFor("title: Flag Content");
					device.Run("dialog No");
					Assert.Empty(Items(backend).Single(i => (string)i["geoLocation"] == "Harbor 2")["flaggers"].AsArray());
					device.Run("tap GalleryActions_RemoteFlag");
					device.Run("dialog Yes");
					device.Run("waitgone #gallery_action_remote_actions");
					device.Run("waitgone hud:");
					Assert.Single(Items(backend).Single(i => (string)i["geoLocation"] == "Harbor 2")["flaggers"].AsArray());

					// Try on: the item's mask reaches the engine, and calibration opens as the face is not scanned yet.
					device.Run("tap view_gallery_item_action_button");
					device.Run("tap GalleryActions_RemoteTryOn");
					device.WaitFor("activity: SelreBex.GarreRio.CalibrationActivity");
					Assert.Contains(device.LoadingMask("Harbor State", "Cheek Logos", "hrb_cheeks"), device.Log);
				}
			}
		}

		[Fact]
		public void FanListPulledDownShowsAnItemChangedOnTheServerAtTheSameCount()
		{
			using (var backend = new BackendServer()) {
				SeedFanGallery(backend);
				using (var device = new DeviceSession(backend)) {
					device.StartOnCameraScreen();
					device.Run("swipe drawerLayout right");
					device.Run("tap =FAN GALLERY / HALL OF FAME");
					device.WaitFor("#GalleryGridView rows=0..7/12");
					device.Run("pick GalleryGridView 0");
					device.WaitFor("\"Harbor 1\"");
					var items = Path.Combine(backend.DataDir, "gallery", "items.json");
					File.WriteAllText(items, File.ReadAllText(items).Replace("\"Harbor 1\"", "\"Harbor One\""));
					device.Run("swipe fragment_gallery_list_view down");
					device.WaitFor("\"Harbor One\"");
				}
			}
		}
	}
}
