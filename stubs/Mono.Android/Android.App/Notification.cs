// Stand-in for Android's notifications (Mono.Android): Notification with its Builder and styles,
// NotificationManager and PendingIntent. Posted notifications are recorded so the device shows them and the
// user can open one (its content intent is then started).
using System;
using Android.Content;
using Android.Graphics;
using Android.StandIn;

namespace Android.App
{
	public partial class Notification : Java.Lang.Object
	{
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public string BigText { get; internal set; }
		public int SmallIcon { get; internal set; }
		public Bitmap LargeIcon { get; internal set; }
		public Android.Net.Uri Sound { get; internal set; }
		public PendingIntent ContentIntent { get; set; }

		public abstract partial class Style : Java.Lang.Object { }

		public partial class BigTextStyle : Style
		{
			internal string text;
			public BigTextStyle BigText(string cs) { text = cs; return this; }
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetLargeIcon(Bitmap icon) { n.LargeIcon = icon; return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetStyle(Style style) { if (style is BigTextStyle b) n.BigText = b.text; return this; }
			public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Notification Build() { return n; }
		}
	}

	public partial class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			lock (DeviceState.Lock) DeviceState.Notifications[id] = notification;
		}

		public void Cancel(int id)
		{
			lock (DeviceState.Lock) DeviceState.Notifications.Remove(id);
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
	}

	public partial class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		public int RequestCode { get; private set; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			// The flags are ignored and a new PendingIntent is always returned, so NoCreate never
			// gives null and UpdateCurrent never updates an existing one, unlike Android.
			return new PendingIntent { Intent = intent, RequestCode = requestCode };
		}

		/// <summary>Sends the intent: starts the activity it names (from outside the app's task flow).</summary>
		public void Send()
		{
			var i = Intent;
			DeviceState.Post(() => ActivityTask.Deliver(i));
		}
	}
}
