/*
 * The Android version of ApplicationManager builds the platform services that the shared base sets
 * up through its Initialize overrides. The pieces include analytics, store purchases, push
 * registration, the camera, recording and a location lookup. Camera frames flow from CameraManager
 * into FacePaintManager, and FacePaintManager's FrameAvailable event feeds RecordingManager.
 * Because of this chain, the capture manager must exist before InitializeRecordingManager reads
 * its frame size. A location lookup connects a Google API client, and the nested listener reads
 * the last known position once. It writes that position into GeoLocationData, calls the stored
 * update action, and then disconnects.
 */
using System;
using Android.Content;
using Android.Telephony;
using Android.Locations;
using Android.OS;
using Android.App;
using System.Collections.Generic;
using SelreBex.MiscUtilsXamarin;
using Android.Graphics;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.swig.FacePaintSDK;
using SelreBex.CameraManagerXamarin;
using Android.Gms.Common.Apis;
using Android.Runtime;
using Android.Gms.Location;
using SelreBex.ProductManagerXamarin;
using SelreBex.RecordManagerXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using System.IO;
using Xamarin.Facebook.Messenger;
using Xamarin.Facebook;
using System.Diagnostics;
using Serilog;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Flurry.Analytics.Portable;

namespace SelreBex.GarreRio {
    public class ApplicationManagerAndroid : ApplicationManager
    {
        /// <summary>
        /// This holds the callback from the two-argument InitializeLocationManager. The listener
        /// copies it only when the listener is first built.
        /// </summary>
        Action ShowAlertDialog;

		static readonly String TAG = "ApplicationManagerAndroid";

        /// <summary>
        /// Reading Instance on this class runs this static constructor, which stores the singleton
        /// in the base _Instance. DrabetixNCAAFApplication.OnCreate reads it here before anything
        /// else.
        /// </summary>
        static ApplicationManagerAndroid() {
            _Instance = new ApplicationManagerAndroid();
        }

        public ApplicationManagerAndroid() {
        }

		/// <summary>
		/// The `as` cast gives null if _Instance holds something other than this type.
		/// </summary>
		public static ApplicationManagerAndroid Instance {
            get {
				return _Instance as ApplicationManagerAndroid;
            }
        }

        public MobileAppTracking.MobileAppTracker MobileAppTracker {
			get; set;
        }

		public override void Init ()
		{
			// The Facebook SDK is set up before base.Init, so it is ready before the shared
			// start-up sequence runs.
			InitializeFacebookMessenger();

            base.Init();
			// Mobile app tracking starts after base.Init. It is given the application object and
			// the advertiser id and key from the shared constants.
			MobileAppTracker = MobileAppTracking.MobileAppTracker.Init (DrabetixNCAAFApplication.Instance,
			                                                  DrabetixNCAAFSharedConstants.Constants.MobileAppTrackingAdvertiserId,
			                                                  DrabetixNCAAFSharedConstants.Constants.MobileAppTrackingConversionKey);
		}

		public override void InitializeViews ()
		{
			Log.ForContext ("TAG", TAG).Information ("InitializeViews");
		}

		public override void InitializeAnalytics ()
		{
			var constants = DrabetixNCAAFSharedConstants.Constants;

			// The full four-part version string is passed to AnalyticsApi before Flurry starts.
			AnalyticsApi.SetAppVersion (AppVersionFull);
			Flurry.Analytics.FlurryAgent.Init (Android.App.Application.Context, constants.AnalyticsKey);
		}

		public override void InitializeCaptureManager ()
		{
			// The frame handler is attached before previewing starts, so the first frames already
			// go to FacePaintManager.
			CameraManager = new CameraManager (new CameraManager.CameraSettings ());
			CameraManager.VideoSampleAvailable += VideoSampleAvailable ;
			CameraManager.StartPreviewing ((int)CameraManager.CameraMode.FACE_TRACKING);
		}

		public override void InitializeProductManager ()
		{
			var constants = DrabetixNCAAFSharedConstants.Constants;
			// The last argument is true for every runtime environment except Production.
			ProductManager = new ProductManagerAndroid (constants.AndroidAppPublicKey,
			                                            constants.IapEncryptionKey,
														constants.ReceiptValidationBaseUrl,
			                                            constants.WebServicesAccessKeyId,
			                                            constants.WebServicesAccessSharedSecret,
														constants.RuntimeEnvironment != RuntimeEnvironment.Production);
		}

		public override void  InitializeRecordingManager ()
		{
			// CameraManager must already exist here, because InitializeCaptureManager creates it.
			var width = CameraManager.CurrentWidth;
			var height = CameraManager.CurrentHeight;
			// This allows three bytes per pixel. For example, 640×480 gives 921600.
			var maxVideoDataBytes = width * height * 3;

			Bitmap watermarkBitmap = null;
			if (!String.IsNullOrEmpty(DrabetixNCAAFSharedConstants.Constants.WatermarkImage)) {
				String suffix;
				// The frame width picks the watermark size. For example, width 640 fails `< 480`
				// and passes `< 720`, so the drawable named WatermarkImage plus "640x480" is
				// loaded. An empty WatermarkImage leaves the bitmap null.
				if (width < 480) {
					suffix = "352x288";
				}
				else if (width < 720) {
					suffix = "640x480";
				}
				else {
					suffix = "1280x720";
				}
				var watermarkResourceId = String.Format ("{0}{1}", DrabetixNCAAFSharedConstants.Constants.WatermarkImage, suffix);
				// InScaled = false decodes the bitmap at its stored pixel size, without density
				// scaling.
				var options = new BitmapFactory.Options() { InScaled = false };
				watermarkBitmap = BitmapFactory.DecodeResource (Android.App.Application.Context.Resources,
				                                                MiscUtils.GetResourceId (watermarkResourceId, "drawable", Android.App.Application.Context.PackageName),
				                                                options);
			}
			RecordingManager = new RecordingManager (width,
			                                         height,
			                                         MiscUtils.GetAppName (),
			                                         watermarkBitmap,
			                                         maxVideoDataBytes,
			                                         22050,
			                                         1,
			                                         64000);
			// Each frame FacePaintManager produces goes on to the recorder. This completes the
			// camera-to-recording chain.
			FacePaintManager.FrameAvailable += RecordingManager.OnVideoSampleAvailable;
		}

		public override void InitializeDeepLinkingHandler ()
		{
		}

		public override void InitializeFacebookMessenger ()
		{
			FacebookSdk.SdkInitialize (DrabetixNCAAFApplication.Instance.ApplicationContext);
		}

		public override void InitializeRemoteNotificationManager ()
		{
			var constants = DrabetixNCAAFSharedConstants.Constants;
			RemoteNotificationManager = new RemoteNotificationManagerAndroid (constants.GcmSenderId,
			                                                                  AppVersion,
			                                                                  constants.PushNotificationTypes,
			                                                                  constants.WebServicesAccessKeyId,
			                                                                  constants.WebServicesAccessSharedSecret,
			                                                                  constants.PushNotificationRegistrationBaseUrl);
			// Registration starts right after the manager is built from the sender id, the app
			// version and the web-service credentials.
			RemoteNotificationManager.RegisterRemoteNotification ();
		}

		public override String GetTrackingModel ()
		{
			// Only the first entry listed under the Models asset folder is used, so that folder
			// must hold at least one file.
			var files = Application.Context.Assets.List ("Models");
			var filename = files [0];
			var trackingModelPath = System.IO.Path.Combine (FileSystemUtils.GetCacheDir (), filename);
			// The asset is copied to the cache directory only when no file exists at that path.
			// Later calls return the existing copy without reading the asset again.
			if (!File.Exists (trackingModelPath)) {
				Directory.CreateDirectory (System.IO.Path.GetDirectoryName (trackingModelPath));
				using (Stream source = Application.Context.Assets.Open ("Models/" + filename)) {
					using (FileStream destination = File.OpenWrite (trackingModelPath)) {
						source.CopyTo (destination);
						source.Close ();
						destination.Close ();
					}
				}
			}
			return trackingModelPath;
		}

		public override void Abort ()
		{
			// This ends the whole app process at once, not just the current activity.
			Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
		}

		void VideoSampleAvailable (IntPtr videoSample, int width, int height, int format){
			// The format argument is not passed on. Every frame is handed to FacePaintManager as
			// YUV IYUV with the reported width and height.
			FacePaintManager.ProcessVideoSample (videoSample, IImage.Format.YUV_IYUV, width, height);
		}

		protected override void OptimizeIfRunningOnSlowDevice ()
		{
		}

		public override String AppVersion {
			get {
				return "2.0.19";
			}
		}

		public override String AppVersionShort {
			get {
				return "2.0";
			}
		}

		public override String AppVersionFull {
			get {
				return "2.0.19.1279";
			}
		}

		public override void InitializeLocationManager (Action<Dictionary<string, string>> updateAction)
		{
			// The base version gets null, so the update action is kept only in
			// LocationUpdateAction here.
			base.InitializeLocationManager (null);

			// The Google client and listener are built once and then reused. A later alert
			// callback is stored in ShowAlertDialog but does not reach the listener that already
			// exists.
			if (_GoogleClient == null) {
				_LocationListener = new LocationListener (this, ShowAlertDialog);

				_GoogleClient = new GoogleApiClient.Builder (Application.Context)
					.AddApi (LocationServices.API)
					.AddConnectionCallbacks (_LocationListener)
					.AddOnConnectionFailedListener (_LocationListener)
					.Build ();
			}

			LocationUpdateAction = updateAction;

			// Each call reconnects. OnConnected then does one read and disconnects, so every call
			// gives at most one location update.
			_GoogleClient.Connect ();
		}

		public void InitializeLocationManager (Action<Dictionary<string, string>> updateAction, Action showAlertDialog)
		{
			ShowAlertDialog = showAlertDialog;
			InitializeLocationManager (updateAction);
		}

		public static async Task<bool> RequestLocationPermission (Action showAlertDialog)
		{
			// The alert callback runs before the system request only on Android 6.0 (API level 23)
			// and later, where location needs a runtime permission.
			if ((showAlertDialog != null) && (Build.VERSION.SdkInt >= BuildVersionCodes.M))
				showAlertDialog();

			var status = await DeviceUtils.RequestPermissionIfNeeded (Plugin.Permissions.Abstractions.Permission.Location);

			return (status == PermissionStatus.Granted);
		}

		public static async Task<bool> IsLocationPermissionEnabled ()
		{
			var status = await CrossPermissions.Current.CheckPermissionStatusAsync (Plugin.Permissions.Abstractions.Permission.Location);

			return (status == PermissionStatus.Granted);
		}

		/// <summary>
		/// This handles the Google client callbacks. It reaches back into the parent for the
		/// client, the GeoLocationData dictionary and the update action.
		/// </summary>
		public class LocationListener : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
		{
			ApplicationManagerAndroid _Parent;
			Action _ShowAlertDialog;

			public LocationListener (ApplicationManagerAndroid parent, Action showAlertDialog)
			{
				_ShowAlertDialog = showAlertDialog;
				_Parent = parent;
			}

			async public void OnConnected (Bundle connectionHint)
			{
				// The permission request is made only once per user, tracked by
				// HasUserBeenPromptedToEnableLocation. Later connections only check the current
				// status.
				if (_Parent._GoogleClient != null) {
					bool permissionGranted;

					if (!ApplicationManager.Instance.HasUserBeenPromptedToEnableLocation) {
						permissionGranted = await RequestLocationPermission (_ShowAlertDialog);
						ApplicationManager.Instance.HasUserBeenPromptedToEnableLocation = true;
					} else {
						permissionGranted = await IsLocationPermissionEnabled ();
					}

					// The last location is read only with permission granted; without it the read
					// throws.
					var location = permissionGranted ? LocationServices.FusedLocationApi.GetLastLocation (_Parent._GoogleClient) : null;
					// A null last location, or a refused permission, leaves GeoLocationData
					// unchanged and skips the update action.
					if ((location != null) && permissionGranted) {
						_Parent.GeoLocationData ["Altitude"] = location.Altitude.ToString ();
						_Parent.GeoLocationData ["Longitude"] = location.Longitude.ToString ();
						_Parent.GeoLocationData ["Latitude"] = location.Latitude.ToString ();

						if (_Parent.LocationUpdateAction != null) {
							_Parent.LocationUpdateAction.Invoke (_Parent.GeoLocationData);
						}
					}

					// The client disconnects whether or not a location was read.
					_Parent._GoogleClient.Disconnect ();
				}
			}

			public void OnConnectionSuspended (int cause)
			{
			}

			public void OnConnectionFailed (Android.Gms.Common.ConnectionResult result)
			{
				// A failed connection is only logged. The update action is not called.
				Log.ForContext("TAG", TAG).Information("OnConnectionFailed: result.ErrorCode = {0}", result.ErrorCode);
			}
		}

		public void DisableLocationManager ()
		{
		}

		private Action<Dictionary<string, string>> LocationUpdateAction {
			get; set;
		}

		private LocationListener _LocationListener;
		private GoogleApiClient _GoogleClient;
    }

}
