/*
 * Settings-screen contract: shows the cheer-animation and location-sharing preferences, prompts to
 * enable location services and reports whether they are on.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface ISettingsViewController
	{
		void UpdateAnimateCheersPreference(bool shouldAnimate);
		void UpdateShareLocationPreference(bool shareLocation);
		void Dismiss();
		void ShowEnableLocationServicesPrompt(string title, string message, string yesButton, string noButton);
		bool LocationServicesEnabled();
	}
}
