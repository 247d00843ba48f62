// Stand-in for Android's Android.App.Activity (Mono.Android): activities on the task's back stack with the real
// lifecycle order. StartActivity/StartActivityForResult make the activity the Intent names and run OnCreate,
// OnStart, OnResume, pausing and stopping the one below; Finish runs OnPause/OnStop/OnDestroy, brings the one
// below back and hands it OnActivityResult; MoveTaskToBack sends the app to the background. Intents naming no
// activity of the app go to "other apps" the device shows and answers. Transitions run on the UI thread after
// the current callback, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Nosensor = 5 }
}

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public string Name { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed partial class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string Label { get; set; }
	}

	public partial class Activity : Context
	{
		Window window;
		Activity caller;
		int requestCode = -1;
		Result resultCode = Result.Canceled;
		Intent resultData;
		bool created, started, resumed, destroyed, attached;
		FragmentManager fragmentManager;
		string title;

		public Activity() { }
		public Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Window Window { get { return window ?? (window = new Window(this)); } }
		public virtual Intent Intent { get; set; }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }
		public FragmentManager FragmentManager { get { return fragmentManager ?? (fragmentManager = new FragmentManager(this)); } }
		public Application Application { get { return Application.Context as Application; } }
		public bool IsFinishing { get; protected set; }
		public bool IsDestroyed { get { return destroyed; } }
		public virtual string Title { get { return title; } set { title = value; } }

		// ---- content ----

		public virtual void SetContentView(int layoutResID) { Window.SetContentView(layoutResID); }
		public virtual void SetContentView(View view) { Window.SetContentView(view); }
		public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) { Window.SetContentView(view, @params); }
		public View FindViewById(int id) { return Window.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return (T)Window.FindViewById(id); }
		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread) action(); else DeviceState.Post(action);
		}
		public void RunOnUiThread(Java.Lang.IRunnable action) { RunOnUiThread(action.Run); }

		// ---- lifecycle callbacks ----

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnDetachedFromWindow() { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnLowMemory() { }

		public virtual void OnBackPressed()
		{
			if (fragmentManager != null && fragmentManager.PopBackStackImmediate()) return;
			Finish();
		}

		// ---- starting and finishing ----

		public override void StartActivity(Intent intent) { StartActivityForResult(intent, -1); }
		public void StartActivityForResult(Type activityType, int requestCode) { StartActivityForResult(new Intent(this, activityType), requestCode); }
		public virtual void StartActivityForResult(Intent intent, int requestCode) { ActivityTask.Start(this, intent, requestCode); }
		public virtual void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode, Bundle options)
		{
			ActivityTask.Start(this, intent, requestCode, fragment);
		}

		public void SetResult(Result resultCode) { SetResult(resultCode, null); }
		public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			DeviceState.Post(() => ActivityTask.Remove(this));
		}

		public bool MoveTaskToBack(bool nonRoot)
		{
			DeviceState.Post(ActivityTask.ToBackground);
			// nonRoot is ignored and true is always returned; Android returns false without moving
			// the task when nonRoot is false and this is not the task's root activity.
			return true;
		}

		// ---- lifecycle driving (used by ActivityTask) ----

		internal Activity Caller { get { return caller; } }
		internal int RequestCode { get { return requestCode; } }
		internal Fragment CallerFragment;

		internal void PerformCreate(Activity from, int code, Intent intent)
		{
			caller = from; requestCode = code; Intent = intent;
			// OnCreate (and OnPostCreate below) always get a null bundle here; Android passes the
			// saved state when it recreates an activity.
			OnCreate(null);
			created = true;
			ActivityTask.Callbacks(c => c.OnActivityCreated(this, null));
			fragmentManager?.DispatchActivityCreated();
		}

		internal void PerformStart(bool restart)
		{
			if (started || destroyed) return;
			if (restart) OnRestart();
			OnStart();
			started = true;
			ActivityTask.Callbacks(c => c.OnActivityStarted(this));
			fragmentManager?.DispatchStart();
		}

		internal void PerformPostCreate() { OnPostCreate(null); }

		internal void PerformResume()
		{
			if (resumed || destroyed) return;
			OnResume();
			resumed = true;
			ActivityTask.Callbacks(c => c.OnActivityResumed(this));
			fragmentManager?.DispatchResume();
			OnPostResume();
			if (!attached)
			{
				attached = true;
				OnAttachedToWindow();
			}
			Window.ScheduleLayout();
		}

		internal void PerformPause()
		{
			if (!resumed) return;
			fragmentManager?.DispatchPause();
			OnPause();
			resumed = false;
			ActivityTask.Callbacks(c => c.OnActivityPaused(this));
		}

		internal void PerformStop()
		{
			if (!started) return;
			fragmentManager?.DispatchStop();
			OnStop();
			started = false;
			ActivityTask.Callbacks(c => c.OnActivityStopped(this));
		}

		internal void PerformDestroy()
		{
			if (destroyed) return;
			fragmentManager?.DispatchDestroy();
			destroyed = true;
			OnDestroy();
			ActivityTask.Callbacks(c => c.OnActivityDestroyed(this));
		}

		internal void PerformActivityResult(int code, Result result, Intent data, Fragment fragment)
		{
			if (fragment != null) fragment.OnActivityResult(code, result, data);
			else OnActivityResult(code, result, data);
		}

		public Result ResultCode { get { return resultCode; } }
		public Intent ResultData { get { return resultData; } }
		internal bool Started { get { return started; } }
		internal bool Resumed { get { return resumed; } }
		internal bool Created { get { return created; } }
	}

	/// <summary>The app's task: the back stack and its transitions (stand-in for the activity manager).</summary>
	public static partial class ActivityTask
	{
		internal static void Callbacks(Action<Application.IActivityLifecycleCallbacks> action)
		{
			foreach (var c in Application.LifecycleCallbacks.ToList()) action(c);
		}

		public static void Start(Activity from, Intent intent, int requestCode, Fragment fragment = null)
		{
			if (intent == null) throw new ArgumentNullException(nameof(intent));
			DeviceState.Post(() => StartNow(from, intent, requestCode, fragment));
		}

		static Type ActivityType(Intent intent)
		{
			var t = intent.Component;
			return t != null && typeof(Activity).IsAssignableFrom(t) ? t : null;
		}

		static void StartNow(Activity from, Intent intent, int requestCode, Fragment fragment)
		{
			var type = ActivityType(intent);
			var below = DeviceState.Top;
			// Only an explicit component naming an Activity subclass starts one of the app's
			// activities here, and intent filters are never matched; any other intent is queued
			// for the device to answer instead of being resolved, so nothing like Android's
			// ActivityNotFoundException is ever thrown.
			if (type == null)
			{
				lock (DeviceState.Lock) DeviceState.External.Add(new ExternalActivity { Intent = intent, Caller = from ?? below, RequestCode = requestCode, Fragment = fragment });
				Context.SentIntents.Add(intent);
				if (below != null) { below.PerformPause(); below.PerformStop(); }
				return;
			}
			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.CallerFragment = fragment;
			if (DeviceState.InBackground) DeviceState.InBackground = false;
			below?.PerformPause();
			lock (DeviceState.Lock) DeviceState.Stack.Add(activity);
			activity.PerformCreate(from, requestCode, intent);
			if (!activity.IsFinishing)
			{
				activity.PerformStart(false);
				activity.PerformPostCreate();
				activity.PerformResume();
			}
			if (below != null && below != activity) below.PerformStop();
		}

		/// <summary>Finishes an activity: pause, bring back the one below (with the result), stop, destroy.</summary>
		internal static void Remove(Activity a)
		{
			Activity below;
			bool wasTop;
			lock (DeviceState.Lock)
			{
				var i = DeviceState.Stack.IndexOf(a);
				if (i < 0) return;
				wasTop = i == DeviceState.Stack.Count - 1;
				below = wasTop && i > 0 ? DeviceState.Stack[i - 1] : null;
			}
			a.PerformPause();
			if (wasTop && below != null && !DeviceState.InBackground && !HasExternalOnTop())
			{
				below.PerformStart(true);
				DeliverResult(a);
				below.PerformResume();
			}
			else DeliverResult(a);
			a.PerformStop();
			a.PerformDestroy();
			lock (DeviceState.Lock) DeviceState.Stack.Remove(a);
		}

		static bool HasExternalOnTop() { lock (DeviceState.Lock) return DeviceState.External.Count > 0; }

		static void DeliverResult(Activity a)
		{
			if (a.RequestCode < 0 || a.Caller == null || a.Caller.IsDestroyed) return;
			a.Caller.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData, a.CallerFragment);
		}

		/// <summary>Home button / MoveTaskToBack: the top activity is paused and stopped; the UI is hidden.</summary>
		public static void ToBackground()
		{
			if (DeviceState.InBackground) return;
			var top = DeviceState.Top;
			top?.PerformPause();
			top?.PerformStop();
			DeviceState.InBackground = true;
			(Application.Context as Application)?.OnTrimMemory(TrimMemory.UiHidden);
		}

		/// <summary>Launcher icon: brings the task back, or starts the launcher activity when the task is empty.</summary>
		public static void Launch(Type mainLauncher)
		{
			var top = DeviceState.Top;
			if (top == null)
			{
				DeviceState.InBackground = false;
				var intent = new Intent(Application.Context, mainLauncher);
				intent.SetAction(Intent.ActionMain);
				StartNow(null, intent, -1, null);
				return;
			}
			if (!DeviceState.InBackground) return;
			DeviceState.InBackground = false;
			if (HasExternalOnTop()) return;
			top.PerformStart(true);
			top.PerformResume();
		}

		/// <summary>Another app answers an intent handed to it: the app comes back and gets the result.</summary>
		public static bool AnswerExternal(ExternalActivity ext, Result result, Intent data)
		{
			lock (DeviceState.Lock) if (!DeviceState.External.Remove(ext)) return false;
			var top = DeviceState.Top;
			if (top != null && !DeviceState.InBackground && !HasExternalOnTop()) top.PerformStart(true);
			if (ext.RequestCode >= 0 && ext.Caller != null && !ext.Caller.IsDestroyed)
				ext.Caller.PerformActivityResult(ext.RequestCode, result, data, ext.Fragment);
			if (top != null && !DeviceState.InBackground && !HasExternalOnTop()) top.PerformResume();
			return true;
		}

		/// <summary>Back pressed: a cancelable dialog is cancelled first, else the top activity handles it.</summary>
		public static void Back()
		{
			Dialog d;
			lock (DeviceState.Lock) d = DeviceState.Dialogs.LastOrDefault();
			if (d != null)
			{
				if (d.IsCancelable) d.Cancel();
				return;
			}
			ExternalActivity ext;
			lock (DeviceState.Lock) ext = DeviceState.External.LastOrDefault();
			if (ext != null) { AnswerExternal(ext, Result.Canceled, null); return; }
			if (DeviceState.InBackground) return;
			DeviceState.Top?.OnBackPressed();
		}

		/// <summary>An intent delivered to the app from outside (a notification tap): a new activity on top.</summary>
		public static void Deliver(Intent intent)
		{
			DeviceState.InBackground = false;
			StartNow(null, intent, -1, null);
		}
	}
}
