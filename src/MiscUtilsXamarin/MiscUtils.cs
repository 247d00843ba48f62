/*
 * Static helpers around the Android application context: posting work to the main thread, reading
 * app identity and locale, building a semicolon-separated user agent, opening URLs, showing
 * toasts, looking up string resources, and getting a single location fix. Failures in URL opening,
 * string lookup and location are logged through Serilog and turned into a fallback result instead
 * of an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Net;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Android.Content.PM;

namespace SelreBex.MiscUtilsXamarin
{
	public static class MiscUtils
	{
		private static Context _Context = Android.App.Application.Context;
		private static Handler _MainHandler = new Handler (Android.App.Application.Context.MainLooper);

		private static readonly String TAG = "MiscUtils";

		public static void RunOnUIThread(System.Action action) {
			// Queues the action on the main looper and returns at once; the action runs later on
			// the UI thread.
			_MainHandler.Post(action);
		}

		public static String GetBundleId() {
			return _Context.PackageName;
		}

		public static String GetAppName() {
			try {
				// LabelRes is zero when the label is a plain string rather than a resource.
				// GetString then throws, and the package manager's label is used instead.
				var appNameRes = _Context.ApplicationInfo.LabelRes;
				return _Context.GetString (appNameRes);
			}
			catch (Exception) {
				return _Context.PackageManager.GetApplicationLabel (_Context.ApplicationInfo);
			}
		}

		public static String GetUserAgent() {
			var locale = GetLocale ();
			string osVersion = Android.OS.Build.VERSION.Release;
			// The six fields, in order, are the package name, the app version, the literal
			// android, the OS release, the device name and the locale.
			return string.Format ("{0};{1};{2};{3};{4};{5}", GetBundleId (), VersionInfo.VersionString, "android",
				osVersion, DeviceUtils.GetCurrentPlatformUserFriendly (), locale);
		}

		public static String GetLocale() {
			return Android.App.Application.Context.Resources.Configuration.Locale.ToString ();
		}

		public static void OpenUrl(String url) {
			try {
				var viewIntent = new Intent ("android.intent.action.VIEW", Android.Net.Uri.Parse (url));
				// Starting an activity from the application context, rather than from an activity,
				// requires the NewTask flag.
				viewIntent.AddFlags (ActivityFlags.NewTask);
				_Context.StartActivity (viewIntent);
			} 
			catch (Exception e) {
				Serilog.Log.ForContext ("TAG", TAG, false).Error (e, "Error OpenUrl");
			}
		}

		public static void OpenFacebookPage(String fbPageUrl, String fbId) {
			OpenUrl(fbPageUrl);
		}

		public static void AlertToastWithText(Android.App.Activity activity, String text) {
			Android.Widget.Toast.MakeText (activity, text, Android.Widget.ToastLength.Short).Show ();
		}

		public static String Localized(this String message, String key = null, String comment = null) {

			// The key is looked up as a string resource name. GetIdentifier gives zero when it is
			// absent, and message is then returned unchanged.
			int resId = GetResourceId (key, "string", Android.App.Application.Context.PackageName);
			if (resId != 0)
				return Android.App.Application.Context.Resources.GetString (resId);

			Serilog.Log.ForContext("TAG", TAG, false).Error ("String with key {0} does not exist", key);
			return message;

		}

		public static int GetResourceId(string variableName, string resourceType, string packageName)
		{
			try {
				return Android.App.Application.Context.Resources.GetIdentifier (variableName, resourceType, packageName);
			} catch (Exception) {
				return 0;
			}
		}

		public static async Task<Position> GetGeoLocation(double accuracyInMeter = 100, Int32 timeoutMilliseconds = 10000) {
			var locator = CrossGeolocator.Current;
			// Sets the accuracy on the shared locator instance, so it also applies to later calls
			// made elsewhere. Returns null on timeout or failure.
			locator.DesiredAccuracy = accuracyInMeter;
			Position position = null;

			try {
				position = await locator.GetPositionAsync(timeoutMilliseconds);
			} catch (Exception e) {
				Serilog.Log.ForContext("TAG", MiscUtils.TAG, false).Error(e, "");				
			}

			return position;
		}

	}
}
