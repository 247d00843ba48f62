// Stand-in for Android's Android.Preferences.PreferenceManager: the app's default preferences
// (<package>_preferences).
namespace Android.Preferences
{
	public partial class PreferenceManager : Java.Lang.Object
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
		}
	}
}
