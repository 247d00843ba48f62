// Stand-in for Google Play services' location API (Xamarin.GooglePlayServices.Location,
// Android.Gms.Location): the fused provider's last known location. The phone stays at one place,
// the same as Plugin.Geolocator's stand-in: env ANDROID_GPS_POSITION ("latitude,longitude"), by
// default Bryant-Denny Stadium, Tuscaloosa; ANDROID_GPS_POSITION=off means no location (null).
using Android.Gms.Common.Apis;

namespace Android.Gms.Location
{
	public static partial class LocationServices
	{
		public static readonly Api API = new Api("LocationServices.API");

		public static readonly IFusedLocationProviderApi FusedLocationApi = new FusedLocationProviderApi();
	}

	public partial interface IFusedLocationProviderApi : Android.Runtime.IJavaObject
	{
		Android.Locations.Location GetLastLocation(GoogleApiClient client);
	}

	sealed partial class FusedLocationProviderApi : Java.Lang.Object, IFusedLocationProviderApi
	{
		public Android.Locations.Location GetLastLocation(GoogleApiClient client)
		{
			if (client == null || !client.IsConnected)
				throw new Java.Lang.IllegalStateException("GoogleApiClient is not connected yet.");
			if (!client.Has(LocationServices.API))
				throw new Java.Lang.IllegalArgumentException("GoogleApiClient is not configured to use the LocationServices.API Api.");
			var fix = Android.Locations.Location.DeviceFix("fused");
			if (fix != null)
				fix.Accuracy = 100;
			return fix;
		}
	}
}
