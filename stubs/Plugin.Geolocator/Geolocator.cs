// Stand-in for Xam.Plugin.Geolocator 3.x (Plugin.Geolocator): the phone stays at one place,
// env ANDROID_GPS_POSITION ("latitude,longitude"), by default Bryant-Denny Stadium, Tuscaloosa;
// ANDROID_GPS_POSITION=off means no fix, and GetPositionAsync then times out.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public Position()
		{
		}

		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public DateTimeOffset Timestamp { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double Accuracy { get; set; }
	}

	public interface IGeolocator
	{
		double DesiredAccuracy { get; set; }
		bool IsGeolocationAvailable { get; }
		bool IsGeolocationEnabled { get; }
		Task<Position> GetPositionAsync(int timeoutMilliseconds = -1, System.Threading.CancellationToken? token = null, bool includeHeading = false);
	}
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		static readonly Lazy<IGeolocator> _Implementation = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

		public static IGeolocator Current
		{
			get { return _Implementation.Value; }
		}
	}

	public class GeolocatorImplementation : IGeolocator
	{
		public double DesiredAccuracy { get; set; } = 100;

		public bool IsGeolocationAvailable
		{
			// Always true in this stub, while the plugin checks whether the device has a location
			// provider.
			get { return true; }
		}

		public bool IsGeolocationEnabled
		{
			get { return ReadFix() != null; }
		}

		static Position ReadFix()
		{
			var fix = Android.Locations.Location.DeviceFix("gps");
			return fix == null ? null : new Position(fix.Latitude, fix.Longitude);
		}

		public async Task<Position> GetPositionAsync(int timeoutMilliseconds = -1, System.Threading.CancellationToken? token = null, bool includeHeading = false)
		{
			var fix = ReadFix();
			if (fix == null) {
				await Task.Delay(timeoutMilliseconds < 0 ? System.Threading.Timeout.Infinite : timeoutMilliseconds, token ?? System.Threading.CancellationToken.None);
				throw new TaskCanceledException("No location fix");
			}
			// Accuracy is copied from DesiredAccuracy rather than measured, and includeHeading is
			// ignored.
			fix.Accuracy = DesiredAccuracy;
			fix.Timestamp = DateTimeOffset.UtcNow;
			return fix;
		}
	}
}
