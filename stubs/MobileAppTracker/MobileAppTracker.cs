// Stand-in for MobileAppTracking (TUNE/MAT ad-attribution SDK, namespace MobileAppTracking): the
// tracker the app measures sessions with. Nothing is sent; what is given is logged.
using Android.App;
using Android.Content;
using Serilog;

namespace MobileAppTracking
{
	public partial class MobileAppTracker : Java.Lang.Object
	{
		static MobileAppTracker _Instance;

		readonly string _AdvertiserId;

		MobileAppTracker(string advertiserId)
		{
			_AdvertiserId = advertiserId;
		}

		public static MobileAppTracker Init(Context context, string advertiserId, string conversionKey)
		{
			Log.ForContext("TAG", "MobileAppTracker").Information("Init advertiser {AdvertiserId}", advertiserId);
			return _Instance = new MobileAppTracker(advertiserId);
		}

		public static MobileAppTracker Instance
		{
			get { return _Instance; }
		}

		public void SetReferralSources(Activity activity)
		{
			Log.ForContext("TAG", "MobileAppTracker").Information("SetReferralSources {Activity}", activity.GetType().Name);
		}

		public void MeasureSession()
		{
			Log.ForContext("TAG", "MobileAppTracker").Information("MeasureSession {AdvertiserId}", _AdvertiserId);
		}
	}
}
