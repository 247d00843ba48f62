// Stand-in for Android's Android.Locations.Location (Mono.Android): a position fix.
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
	}
}
