// Stand-in support (not an Android API): what the phone's screen shows besides activities — dialogs, toasts,
// notifications, the HUD, intents handed to other apps — recorded for the device program (stubs/Device).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
	/// <summary>An intent the app handed to another app (share chooser, URL, e-mail); the device answers it.</summary>
	public class ExternalActivity
	{
		public Intent Intent;
		public Activity Caller;
		public int RequestCode;
		public Fragment Fragment;
	}

	public class ToastRecord
	{
		public string Text;
		public DateTime Until;
	}

	public class HudRecord
	{
		public string Status;
		public int Progress = -1;
		public string Kind;
		public Action ClickCallback;
		public Action CancelCallback;
		public DateTime? Until;
	}

	public static partial class DeviceState
	{
		public static readonly object Lock = new object();
		/// <summary>Activities of the app's task, bottom first.</summary>
		public static readonly List<Activity> Stack = new List<Activity>();
		public static bool InBackground;
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<ToastRecord> Toasts = new List<ToastRecord>();
		public static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
		public static readonly List<ExternalActivity> External = new List<ExternalActivity>();
		public static HudRecord Hud;
		public static System.Reflection.Assembly AppAssembly;
		public static string AppDirectory;

		/// <summary>The app's folder (its assembly, native libraries, manifest, Resources/ and Assets/): the one the device
		/// loaded it from, else this program's own.</summary>
		public static string AppFolder
		{
			get { return AppDirectory ?? System.AppContext.BaseDirectory; }
		}

		/// <summary>The path in env variable, else name in the app's folder.</summary>
		public static string InAppFolder(string variable, string name)
		{
			var path = System.Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(path) ? System.IO.Path.Combine(AppFolder, name) : path;
		}
		/// <summary>The screen size the device reports, in pixels (from the display metrics).</summary>
		public static int ScreenWidth { get { return Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels; } }
		public static int ScreenHeight { get { return Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels; } }
		public static float Density { get { return Android.Content.Res.Resources.System.DisplayMetrics.Density; } }

		public static Activity Top
		{
			get { lock (Lock) return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; }
		}

		/// <summary>An exception the app left unhandled on a looper thread ends the app, as on Android: it goes to standard
		/// error, the AppDomain.UnhandledException handlers hear it (a crash reporter writes its report, the device prints
		/// it), and the process exits with status 1.</summary>
		public static void ReportCrash(Exception e)
		{
			Console.Error.WriteLine("[device] app exception on thread " + System.Threading.Thread.CurrentThread.Name + ": " + e);
			System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
			Environment.Exit(1);
		}

		/// <summary>Queues work on the UI thread (the main looper).</summary>
		public static void Post(Action action)
		{
			new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Guard(action));
		}

		public static void PostDelayed(Action action, long ms)
		{
			new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() => Guard(action), ms);
		}

		public static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { ReportCrash(e); }
		}
	}
}
