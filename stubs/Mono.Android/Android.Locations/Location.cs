// Stand-in for Android's Android.Locations.Location (Mono.Android): a position fix, and the phone's
// own place: env ANDROID_GPS_POSITION ("latitude,longitude"), by default Bryant-Denny Stadium,
// Tuscaloosa; ANDROID_GPS_POSITION=off means the phone has no fix.
using System;
using System.Globalization;

namespace Android.Locations
{
	public partial class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public float Accuracy { get; set; }
		/// <summary>UTC time of the fix, in milliseconds since 1970.</summary>
		public long Time { get; set; }

		/// <summary>Where the phone is now, as the given provider reports it; null when it has no fix.</summary>
		public static Location DeviceFix(string provider)
		{
			var value = Environment.GetEnvironmentVariable("ANDROID_GPS_POSITION");
			if (string.IsNullOrWhiteSpace(value))
				value = "33.2083,-87.5504";
			var parts = value.Split(',');
			double latitude, longitude;
			if (parts.Length < 2
				|| !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
				|| !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
				return null;
			return new Location(provider) {
				Latitude = latitude,
				Longitude = longitude,
				Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			};
		}
	}
}
