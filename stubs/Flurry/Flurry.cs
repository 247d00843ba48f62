// Stand-in for Flurry Analytics for Xamarin (Flurry.Analytics.FlurryAgent,
// Flurry.Analytics.Portable.AnalyticsApi): starting the agent and logging events. Nothing is
// sent; each call is logged with what it is given.
using System.Collections.Generic;
using Android.Content;
using Serilog;

namespace Flurry.Analytics
{
	public static partial class FlurryAgent
	{
		public static void Init(Context context, string apiKey)
		{
			Log.ForContext("TAG", "Flurry").Information("FlurryAgent.Init {ApiKey}", apiKey);
		}
	}
}

namespace Flurry.Analytics.Portable
{
	public static partial class AnalyticsApi
	{
		public static void SetAppVersion(string version)
		{
			Log.ForContext("TAG", "Flurry").Information("SetAppVersion {Version}", version);
		}

		public static void LogEvent(string eventId)
		{
			Log.ForContext("TAG", "Flurry").Information("LogEvent {EventId}", eventId);
		}

		public static void LogEvent(string eventId, Dictionary<string, string> parameters)
		{
			Log.ForContext("TAG", "Flurry").Information("LogEvent {EventId} {@Parameters}", eventId, parameters);
		}
	}
}
