// Stand-in for the Facebook SDK's core and app events (Xamarin.Facebook, Xamarin.Facebook.AppEvents):
// initialising the SDK and logging app events. Nothing is sent; what is given is logged.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Serilog;

namespace Xamarin.Facebook
{
	public static partial class FacebookSdk
	{
		public static bool IsInitialized { get; private set; }

		public static void SdkInitialize(Context applicationContext)
		{
			IsInitialized = true;
			Log.ForContext("TAG", "FacebookSdk").Information("SdkInitialize");
		}
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public partial class AppEventsLogger : Java.Lang.Object
	{
		readonly string _ApplicationId;

		AppEventsLogger(string applicationId)
		{
			_ApplicationId = applicationId;
		}

		public static AppEventsLogger NewLogger(Context context, string applicationId)
		{
			return new AppEventsLogger(applicationId);
		}

		public static void ActivateApp(Context context, string applicationId)
		{
			Log.ForContext("TAG", "AppEventsLogger").Information("ActivateApp {AppId} ({Context})", applicationId, context.GetType().Name);
		}

		public static void DeactivateApp(Context context, string applicationId)
		{
			Log.ForContext("TAG", "AppEventsLogger").Information("DeactivateApp {AppId} ({Context})", applicationId, context.GetType().Name);
		}

		/// <summary>
		/// This stub only writes the event to the log, whereas the Facebook SDK's AppEventsLogger
		/// queues events and sends them to Facebook.
		/// </summary>
		public void LogEvent(string eventName, Bundle parameters)
		{
			Log.ForContext("TAG", "AppEventsLogger").Information("LogEvent {AppId} {Event} {Parameters}", _ApplicationId, eventName, parameters == null ? null : parameters.ToString());
		}
	}
}
