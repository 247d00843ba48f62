// Stand-in for Google Play services' GCM client (Xamarin.GooglePlayServices.Gcm, Android.Gms.Gcm):
// the service base that push messages are handed to, and the InstanceID scope for GCM tokens.
// The device delivers a push message by creating the app's GcmListenerService subclass and calling
// OnMessageReceived, or by starting it with a RECEIVE intent whose extras are the message data.
using Android.Content;
using Android.OS;

namespace Android.Gms.Gcm
{
	public abstract partial class GcmListenerService : Android.App.Service
	{
		public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";
		public const string ExtraFrom = "from";

		protected GcmListenerService()
		{
		}

		public virtual void OnMessageReceived(string from, Bundle data)
		{
		}

		/// <summary>A RECEIVE intent is a message: its "from" extra is the sender, the other extras the data.</summary>
		public override void OnStart(Intent intent, int startId)
		{
			if (intent == null || intent.Action != ActionReceive)
				return;
			var data = intent.Extras ?? new Bundle();
			var from = data.GetString(ExtraFrom);
			data.Remove(ExtraFrom);
			OnMessageReceived(from, data);
		}
	}

	public sealed partial class GoogleCloudMessaging : Java.Lang.Object
	{
		/// <summary>The InstanceID scope of a token that GCM messages are sent to.</summary>
		public const string InstanceIdScope = "GCM";
	}
}
