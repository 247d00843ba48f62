/*
 * Holds two on/off settings, animated cheers and location sharing, as bool preferences that read
 * as true when unset. Taps from the attached settings view controller toggle them. Each toggle
 * logs an event, flips the value through its property, then reads it back and pushes it to the
 * view. Turning cheers on also flags the main view manager. Turning sharing on is stored only if
 * location services are enabled; otherwise a localized prompt is shown and the stored value stays
 * false.
 */
using Flurry.Analytics.Portable;
using Misc = SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
	public class SettingsViewManager
	{
		private static readonly string TAG = "SettingsViewManager";
		private static readonly string ANIMATEDCHEERSKEY = "AnimatedCheers";
		private static readonly string SHARELOCATIONKEY = "ShareLocation";

		private ISettingsViewController _ViewController;

		/// <summary>
		/// applicationManager is not kept; the AnimatedCheers setter uses
		/// ApplicationManager.Instance.
		/// </summary>
		public SettingsViewManager(ApplicationManager applicationManager)
		{
		}

		public void OnEnter( ISettingsViewController viewController )
		{
			_ViewController = viewController;
		}

		public void OnExit()
		{
			_ViewController = null;
		}

		/// <summary>
		/// Needs an attached controller, because _ViewController is used without a null check.
		/// </summary>
		public void OnToggleAnimatedCheersButtonTapped()
		{
			AnalyticsApi.LogEvent ("Settings-AnimatedCheers");

			AnimatedCheers = !AnimatedCheers;

			_ViewController.UpdateAnimateCheersPreference(AnimatedCheers);
		}

		public void OnToggleShareLocationButtonTapped()
		{
			AnalyticsApi.LogEvent ("Settings-ShareLocation");

			ShareLocation = !ShareLocation;

			// Reads the property again, so a blocked enable sends false to the view.
			_ViewController.UpdateShareLocationPreference( ShareLocation );
		}

		public void OnCloseButtonTapped()
		{
			AnalyticsApi.LogEvent ("Settings-Close");

			_ViewController.Dismiss();
		}

		public bool AnimatedCheers
		{
			get
			{
				return Misc.PreferencesUtils.GetBoolPreference ( ANIMATEDCHEERSKEY, true );
			}

			set
			{
				// Only a false-to-true change sets the flag; turning it off or writing the same
				// value just stores it.
				if ( !AnimatedCheers && value )
				{
					// Let main view manager know that we returned from showing animated cheers view
					ApplicationManager.Instance.MainViewManager.ShouldShowAnimatedCheersView = true;
				}
					
				Misc.PreferencesUtils.SetBoolPreference ( ANIMATEDCHEERSKEY, value );
			}
		}

		public bool ShareLocation
		{
			get
			{
				return Misc.PreferencesUtils.GetBoolPreference ( SHARELOCATIONKEY, true );
			}

			set
			{
				// Every other case, including turning sharing off, is stored at once by the else
				// branch.
				if (!ShareLocation && value) 
				{
					bool locationServicesEnabled = _ViewController.LocationServicesEnabled ();
					if (locationServicesEnabled) {
						Misc.PreferencesUtils.SetBoolPreference (SHARELOCATIONKEY, value);
					} else {
						var title = Misc.MiscUtils.Localized ("Location Services Required", "enable_location_title");
						var description = Misc.MiscUtils.Localized ("To share your location to the public gallery, you need to allow location access in your device settings", "enable_location_message");
						var okayString = Misc.MiscUtils.Localized ("Okay", "okay");
						var cancelString = Misc.MiscUtils.Localized ("Cancel", "cancel");

						_ViewController.ShowEnableLocationServicesPrompt (title, description, okayString, cancelString);
					}
				} else {
					Misc.PreferencesUtils.SetBoolPreference ( SHARELOCATIONKEY, value );
				}
			}
		}
	}
}
