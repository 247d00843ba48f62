using System.Linq;
using SelreBex.DrabetixNCAAFShared;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>The sidebar lists this edition's screens and each row's tag (looked up by its label) opens its screen.</summary>
	[Collection("SharedApp")]
	public class SidebarTests
	{
		[Fact]
		public void EachMenuRowOpensItsScreenAndAnUnknownTagNothing()
		{
			var sidebar = new SidebarViewManager(null);
			ViewRecorder view;
			sidebar.OnEnter(ViewRecorder.Create<ISidebarViewController>(out view));
			var items = sidebar.GetSidebarMenuItems();
			Assert.Equal(new[] { "CHOOSE A TEAM", "SCAN YOUR FACE", "MY GALLERY", "FAN GALLERY / HALL OF FAME", "SETTINGS", "TERMS OF SERVICE / PRIVACY" }, items);

			foreach (var label in items)
				sidebar.OnSidebarButtonTapped(DrabetixNCAAFSharedConstants.Constants.SidebarItems[label]);
			sidebar.OnSidebarButtonTapped(DrabetixNCAAFSharedConstants.Constants.SidebarItems["MOST DIE HARD SCHOOL"]);
			sidebar.OnSidebarButtonTapped(99);
			Assert.Equal(new[] { "ShowTeamsView", "ShowCalibrationView", "ShowGalleryView", "ShowGalleryView", "ShowSettingsView", "ShowAboutView", "ShowMostDieHardSchoolView" }, view.Names());
			Assert.Equal(new object[] { false, true }, view.Calls("ShowGalleryView").Select(a => a[0]));

			sidebar.OnCloseButtonTapped();
			sidebar.OnExit();
			sidebar.OnSidebarButtonTapped(0);
			Assert.Equal("Hide", view.Names().Last());
		}
	}
}
