/*
 * Calls the sidebar and settings view managers directly with recording view controllers, then
 * reads back which view methods they called. The sidebar opens a screen for any tag in
 * SidebarItems and ignores other tags. The settings manager asks the view whether location
 * services are on before turning sharing on, and turning cheers on also tells the main view to
 * show them.
 */
using System.Linq;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>
	/// The sidebar's tag for a screen this edition leaves out of the menu still opens it, an unknown
	/// tag nothing; the settings keep location sharing off while the phone's location services are off.
	/// </summary>
	[Collection("SharedApp")]
	public class SidebarAndSettingsTests
	{
		[Fact]
		public void AHiddenRowsTagOpensItsScreenAndAnUnknownTagNothing()
		{
			var sidebar = new SidebarViewManager(null);
			ViewRecorder view;
			sidebar.OnEnter(ViewRecorder.Create<ISidebarViewController>(out view));
			sidebar.OnSidebarButtonTapped(DrabetixNCAAFSharedConstants.Constants.SidebarItems["MOST DIE HARD SCHOOL"]);
			// 99 is not a tag in SidebarItems, so this tap records nothing.
			sidebar.OnSidebarButtonTapped(99);
			Assert.Equal(new[] { "ShowMostDieHardSchoolView" }, view.Names());

			sidebar.OnCloseButtonTapped();
			sidebar.OnExit();
			sidebar.OnSidebarButtonTapped(0);
			// After OnExit a tap records nothing more, so the last recorded call stays Hide.
			Assert.Equal("Hide", view.Names().Last());
		}

		[Fact]
		public void LocationSharingTurnsOnOnlyWithLocationServicesAndCheersComeBackWhenTurnedOn()
		{
			var app = new TestApp();
			var settings = app.SettingsViewManager;
			ViewRecorder view;
			bool servicesOn = false;
			settings.OnEnter(ViewRecorder.Create<ISettingsViewController>(out view));
			// The view's answer to LocationServicesEnabled follows servicesOn; every other call
			// answers null.
			view.Answer = (name, args) => name == "LocationServicesEnabled" ? (object)servicesOn : null;
			PreferencesUtils.SetBoolPreference("ShareLocation", false);

			settings.OnToggleShareLocationButtonTapped();
			Assert.False(settings.ShareLocation);
			// With services off, the tap leaves sharing off, marks the user as opted out and shows
			// the prompt.
			Assert.True(app.UserLocationOptedOut);
			Assert.Equal("Location Services Required", view.Calls("ShowEnableLocationServicesPrompt").Single()[0]);
			servicesOn = true;
			settings.OnToggleShareLocationButtonTapped();
			Assert.True(settings.ShareLocation);
			Assert.Equal(new object[] { false, true }, view.Calls("UpdateShareLocationPreference").Select(a => a[0]));

			settings.AnimatedCheers = false;
			app.MainViewManager.ShouldShowAnimatedCheersView = false;
			settings.OnToggleAnimatedCheersButtonTapped();
			Assert.True(settings.AnimatedCheers);
			Assert.True(app.MainViewManager.ShouldShowAnimatedCheersView);
			settings.OnExit();
		}
	}
}
