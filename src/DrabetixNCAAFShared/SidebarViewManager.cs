/*
 * Builds the sidebar menu for the current app flavor and routes taps to the matching screen.
 * GetSidebarMenuItems always adds calibration, my gallery and about. It adds choose-team, public
 * gallery, leaderboard and settings only when the flavor flags allow them, and it passes each
 * label through localization. OnSidebarButtonTapped looks up the tag for each label in
 * SidebarItems and compares the tapped tag with it. On a match it logs an event and asks the
 * controller set by OnEnter to show that screen.
 */
using System.Collections.Generic;
using SelreBex.MiscUtilsXamarin;
using Flurry.Analytics.Portable;

namespace SelreBex.DrabetixNCAAFShared
{
	public class SidebarViewManager
	{
		private readonly ApplicationManager _ApplicationManager;
		private ISidebarViewController _ViewController;

		public SidebarViewManager( ApplicationManager applicationManager )
		{
			_ApplicationManager = applicationManager;
		}

		public void OnEnter( ISidebarViewController viewController )
		{
			_ViewController = viewController;
		}

		public void OnExit()
		{
			_ViewController = null;
		}

		/// <summary>
		/// Branches are checked in order and the first match wins. An unknown tag does nothing, and
		/// with no controller attached not even an event is logged.
		/// </summary>
		public void OnSidebarButtonTapped(int tag)
		{
			if (_ViewController != null)
			{
				var constants = DrabetixNCAAFSharedConstants.Constants;
						
        		// Show Team Selection
        		if (tag == constants.SidebarItems[ constants.SidebarChooseATeam ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-Teams");

					_ViewController.ShowTeamsView();
        		}
        		// Show Calibration
        		else if (tag == constants.SidebarItems[ constants.SidebarCalibration ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-Calibrate");

					_ViewController.ShowCalibrationView();
        		}
        		// Show Gallery
        		else if (tag == constants.SidebarItems[ constants.SidebarMyGallery ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-MyGallery");

					// The same gallery view serves both entries; false selects the user's own
					// gallery.
					_ViewController.ShowGalleryView( false );
        		}
        		// Show Public Gallery
        		else if (tag == constants.SidebarItems[ constants.SidebarPublicGallery ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-HallOfFame");

					// true selects the public gallery, logged under a separate event name.
					_ViewController.ShowGalleryView( true );
        		}
				// Show Most DieHard Schools
				else if (tag == constants.SidebarItems[ constants.SidebarLeaderboard ])
				{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-MostDieHardSchool");

					_ViewController.ShowMostDieHardSchoolView();
				}
        		// Show Settings
        		else if (tag == constants.SidebarItems[ constants.SidebarSettings ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-Settings");

					_ViewController.ShowSettingsView();
        		}
        		// Show About
        		else if (tag == constants.SidebarItems[ constants.SidebarTermsOfUse ])
        		{
					// Record analytics
					AnalyticsApi.LogEvent ("Sidebar-About");

					_ViewController.ShowAboutView();
        		}
            }
		}

		/// <summary>
		/// Returns localized display labels in a fixed order, not tags. For example, a one-team
		/// flavor with leaderboard and settings but no hall of fame gives five items: calibration,
		/// my gallery, leaderboard, settings, about.
		/// </summary>
		public List<string> GetSidebarMenuItems()
		{
			// Based on the current selected flavor, build a list of sidebar menu items
			var sidebarMenuItems = new List<string>();
			var constants = DrabetixNCAAFSharedConstants.Constants;

			// Single-team flavors leave out team choice, so no choose-team tag can be tapped.
			if (!constants.AppFlavorHasOneTeam) 
			{
				sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarChooseATeam, "sidebar_choose_team") );
			}

			sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarCalibration, "sidebar_calibrate") );
			sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarMyGallery, "sidebar_my_gallery") );

			if (constants.AppFlavorHasHallOfFame) 
			{
				sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarPublicGallery, "sidebar_heisman_gallery") );
			}

			if (constants.AppFlavorHasLeaderboard) 
			{
				sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarLeaderboard, "sidebar_most_diehard_school") );
			}

			if (constants.AppFlavorHasSettings ) 
			{
				sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarSettings, "sidebar_settings") );
			}

			sidebarMenuItems.Add( MiscUtils.Localized (constants.SidebarTermsOfUse, "sidebar_about") );

			return sidebarMenuItems;
		}

		public void OnCloseButtonTapped()
		{
			// Record analytics
			AnalyticsApi.LogEvent ("Sidebar-Close");
			// The close event is logged even when no controller is attached, and then hiding is
			// skipped.
			if ( _ViewController != null )
			{
				_ViewController.Hide();
			}
		}


	}
}
