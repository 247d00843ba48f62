/*
 * Settings-center contract: wipe the stored user defaults, or close the screen.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoSettingsCenterViewController
	{
		void WipeUserDefaults();
		void Dismiss();
	}
}
