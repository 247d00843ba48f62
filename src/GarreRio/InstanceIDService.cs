using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using SelreBex.MiscUtilsXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using Serilog;

namespace SelreBex.GarreRio
{
    [Service (Exported = false), IntentFilter (new [] { "com.google.android.gms.iid.InstanceID" })]
    public class InstanceIDService : InstanceIDListenerService
    {
        private static readonly string TAG = "InstanceIDService";

        public InstanceIDService ()
        {
        }

        /**
     * Called if InstanceID token is updated. This may occur if the security of
     * the previous token had been compromised. This call is initiated by the
     * InstanceID provider.
     */
        public override void OnTokenRefresh ()
        {
            // Runs when the platform rotates the instance token.
            Log.ForContext("TAG", InstanceIDService.TAG).Information("OnTokenRefresh");

            // The stored token is cleared first so nothing uses the old one while registration is
            // in progress.
            PreferencesUtils.SetStringPreference(IRemoteNotificationManager.RemoteNotificationDeviceTokenKey, null);

            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService (intent);
        }
    }
}
