// Stand-in for the UI part of Android's Android.Content.Context (Mono.Android): styled attributes, the UI system
// services (layout inflater, notifications) and starting the app's activities (see Android.App.ActivityTask).
using Android.App;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
	public partial class Context
	{
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
		{
			return new TypedArray(set, attrs);
		}

		static NotificationManager notificationManager;

		static Context()
		{
			RegisterSystemService(LayoutInflaterService, context => LayoutInflater.From(context));
			RegisterSystemService(NotificationService, context => notificationManager ?? (notificationManager = new NotificationManager()));
		}

		/// <summary>From a non-activity context (application, service), as from an activity: an activity of the app
		/// starts on the task; any other intent goes to the other apps the device shows (and into SentIntents).</summary>
		partial void StartActivityCore(Intent intent)
		{
			ActivityTask.Start(this as Activity, intent, -1);
		}
	}

	public enum TrimMemory
	{
		Complete = 80,
		Moderate = 60,
		Background = 40,
		UiHidden = 20,
		RunningCritical = 15,
		RunningLow = 10,
		RunningModerate = 5,
	}
}
