// Stand-in for Android's Android.Provider settings the app's notifications name (Mono.Android).
namespace Android.Provider
{
	public partial class Settings
	{
		public partial class System
		{
			/// <summary>The user's notification sound.</summary>
			public static Android.Net.Uri DefaultNotificationUri { get { return Android.Net.Uri.Parse("content://settings/system/notification_sound"); } }
		}
	}
}
