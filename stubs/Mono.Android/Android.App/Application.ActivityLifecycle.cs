// Stand-in for the activity-lifecycle part of Android's Android.App.Application (Mono.Android): registered
// callbacks hear every activity's lifecycle steps.
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
	public partial class Application
	{
		public partial interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}

		public virtual void OnTrimMemory(Android.Content.TrimMemory level) { }

		/// <summary>
		/// The list is static here, so every Application object shares it, while Android keeps one
		/// list per application.
		/// </summary>
		internal static readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { LifecycleCallbacks.Add(callback); }
	}
}
