/*
 * Fetches a GCM registration token for the configured sender id and saves it under the remote
 * notification device-token key. On any failure it logs the error and stores null instead, so no
 * older token is left in place.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm.Iid;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.RemoteNotificationManagerXamarin;
using Serilog;

namespace SelreBex.GarreRio
{
    [Service (Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        private static readonly string TAG = "RegistrationIntentService";
        private readonly string _MessageSenderId;

        public RegistrationIntentService() {
            // The sender id is read once, when the service is constructed.
            _MessageSenderId = DrabetixNCAAFSharedConstants.Constants.GcmSenderId;
        }

        protected override void OnHandleIntent (Intent intent)
        {
            try
            {

                var instanceID = InstanceID.GetInstance(Application.Context);
                // GetToken blocks on the network. OnHandleIntent runs on the IntentService worker
                // thread, not the UI thread.
                var token = instanceID.GetToken(_MessageSenderId, Android.Gms.Gcm.GoogleCloudMessaging.InstanceIdScope, null);

                PreferencesUtils.SetStringPreference(IRemoteNotificationManager.RemoteNotificationDeviceTokenKey, token);
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", RegistrationIntentService.TAG).Error(e, "Failed to complete token refresh");

                PreferencesUtils.SetStringPreference(IRemoteNotificationManager.RemoteNotificationDeviceTokenKey, null);
            }
        }
    }
}
