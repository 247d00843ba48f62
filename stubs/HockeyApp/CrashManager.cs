// Stand-in for HockeyApp's crash reporting (HockeySDK.Xamarin, namespace HockeyApp): CrashManager
// and CrashManagerListener. Register watches for crashes: an unhandled exception is written as a
// report, with the listener's description, to <data>/files/HockeyApp/<time>.stacktrace. Nothing is
// sent anywhere; a report the listener would auto-upload is logged as such.
using System;
using System.IO;
using System.Text;
using Android.Content;
using Serilog;

namespace HockeyApp
{
	public partial class CrashManagerListener : Java.Lang.Object
	{
		/// <summary>Text sent along with a crash report.</summary>
		public virtual string Description
		{
			get { return null; }
		}

		public virtual bool ShouldAutoUploadCrashes()
		{
			return false;
		}
	}

	public static partial class CrashManager
	{
		static readonly object _Lock = new object();
		static CrashManagerListener _Listener;
		static string _AppId;
		static string _ReportsDir;
		static bool _Hooked;

		public static void Register(Context context, string appId, CrashManagerListener listener)
		{
			lock (_Lock) {
				_AppId = appId;
				_Listener = listener;
				_ReportsDir = Path.Combine(context.FilesDir.AbsolutePath, "HockeyApp");
				if (!_Hooked) {
					AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
					_Hooked = true;
				}
			}
			Log.ForContext("TAG", "HockeyApp").Information("CrashManager registered for app id {AppId}", appId);
		}

		static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			CrashManagerListener listener;
			string dir, appId;
			lock (_Lock) {
				listener = _Listener;
				dir = _ReportsDir;
				appId = _AppId;
			}
			try {
				var report = new StringBuilder();
				report.AppendLine("Package: " + Android.Content.PM.ApplicationInfo.Current.PackageName);
				report.AppendLine("App id: " + appId);
				report.AppendLine("Date: " + DateTime.UtcNow.ToString("o"));
				report.AppendLine();
				report.AppendLine(Convert.ToString(e.ExceptionObject));
				var description = listener == null ? null : listener.Description;
				if (!string.IsNullOrEmpty(description)) {
					report.AppendLine();
					report.AppendLine("Description:");
					report.AppendLine(description);
				}
				Directory.CreateDirectory(dir);
				var path = Path.Combine(dir, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".stacktrace");
				File.WriteAllText(path, report.ToString());
				bool upload = listener != null && listener.ShouldAutoUploadCrashes();
				Console.Error.WriteLine("HockeyApp: crash report written to " + path + (upload ? " (would be uploaded)" : ""));
			} catch (Exception failure) {
				Console.Error.WriteLine("HockeyApp: could not write the crash report: " + failure.Message);
			}
		}
	}
}
