/*
 * Receives GCM messages and turns each one into a system notification. The text comes from the
 * "message" entry, or from the common title string when that entry is missing. Tapping the
 * notification opens MainActivity with a flag saying it was launched from a push. Every
 * notification uses the same id, so a new one replaces the previous one.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using SelreBex.MiscUtilsXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using Serilog;

namespace SelreBex.GarreRio
{
    [Service (Exported = false), IntentFilter (new [] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class GcmService : GcmListenerService
    {
        private static readonly string TAG = "GcmService";

        public GcmService ()
        {
        }

        public override void OnMessageReceived (string from, Bundle data)
        {
            // Bundle.Get returns null when the key is absent, which leads to the fallback text.
            string message = (string)data.Get("message");
            if (message == null)
            {
                message = Resources.GetString(Resource.String.common_notification_title);
            }

            Log.ForContext("TAG", GcmService.TAG).Information("Received: " + data.ToString());
            Log.ForContext("TAG", GcmService.TAG).Information("From: " + from);

            Intent resultIntent = new Intent(this, typeof(MainActivity));
            // The extra lets MainActivity know it was opened from a notification.
            resultIntent.PutExtra(RemoteNotificationManagerAndroid.LaunchedFromPushNotificationKey, true);

            SendNotification (message, resultIntent);
        }

        void SendNotification (string msg, Intent intent)
        {
            var notificationManager = GetSystemService (Context.NotificationService) as NotificationManager;

            // With request code 0 and UpdateCurrent, the same PendingIntent is reused and its
            // extras are refreshed for each message.
            var pendingIntent = PendingIntent.GetActivity (this, 0, intent, PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new Notification.Builder (this)
                .SetLargeIcon (BitmapFactory.DecodeResource (Resources, Resource.Drawable.icon))
                .SetSmallIcon (Resource.Drawable.webviewicon)
				.SetContentTitle (Resources.GetString(Resource.String.common_notification_title))
                .SetStyle (new Notification.BigTextStyle ().BigText (msg))
				.SetContentText (msg)
                .SetSound (Settings.System.DefaultNotificationUri)
                .SetContentIntent (pendingIntent);

            // The fixed NOTIFICATION_ID makes each new message replace the one already shown.
            notificationManager.Notify(RemoteNotificationManagerAndroid.NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
