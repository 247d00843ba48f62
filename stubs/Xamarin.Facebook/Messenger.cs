// Stand-in for the Facebook Messenger SDK (Xamarin.Facebook.Messenger): sharing a photo or video to
// Messenger, and the thread that Messenger opened the app for. Sharing hands Messenger (package
// com.facebook.orca) a SEND intent with the media and its metadata, which goes out of the app to the
// device. A reply flow is a PICK intent from Messenger with the thread token and metadata as extras.
using System;
using Android.App;
using Android.Content;
using Serilog;

namespace Xamarin.Facebook.Messenger
{
	public partial class MessengerThreadParams : Java.Lang.Object
	{
		public MessengerThreadParams(string threadToken, string metadata)
		{
			ThreadToken = threadToken;
			Metadata = metadata;
		}

		public string ThreadToken { get; private set; }
		public string Metadata { get; private set; }
	}

	public partial class ShareToMessengerParams : Java.Lang.Object
	{
		internal ShareToMessengerParams(ShareToMessengerParamsBuilder builder)
		{
			Uri = builder.Uri;
			MimeType = builder.MimeType;
			MetaData = builder.MetaData;
		}

		public Android.Net.Uri Uri { get; private set; }
		public string MimeType { get; private set; }
		public string MetaData { get; private set; }

		public static ShareToMessengerParamsBuilder NewBuilder(Android.Net.Uri uri, string mimeType)
		{
			return new ShareToMessengerParamsBuilder(uri, mimeType);
		}
	}

	public partial class ShareToMessengerParamsBuilder : Java.Lang.Object
	{
		internal ShareToMessengerParamsBuilder(Android.Net.Uri uri, string mimeType)
		{
			Uri = uri;
			MimeType = mimeType;
		}

		internal Android.Net.Uri Uri { get; private set; }
		internal string MimeType { get; private set; }
		internal string MetaData { get; private set; }

		public ShareToMessengerParamsBuilder SetMetaData(string metaData)
		{
			MetaData = metaData;
			return this;
		}

		public ShareToMessengerParams Build()
		{
			return new ShareToMessengerParams(this);
		}
	}

	public static partial class MessengerUtils
	{
		public const string PackageName = "com.facebook.orca";
		public const string ExtraThreadToken = "com.facebook.orca.extra.THREAD_TOKEN";
		public const string ExtraMetadata = "com.facebook.orca.extra.METADATA";

		/// <summary>The thread Messenger asked for a reply to, or null when the intent carries none.</summary>
		public static MessengerThreadParams GetMessengerThreadParamsForIntent(Intent intent)
		{
			if (intent == null || !intent.HasExtra(ExtraThreadToken))
				return null;
			return new MessengerThreadParams(intent.GetStringExtra(ExtraThreadToken), intent.GetStringExtra(ExtraMetadata));
		}

		static Intent ShareIntent(ShareToMessengerParams shareParams)
		{
			var intent = new Intent(Intent.ActionSend);
			intent.SetPackage(PackageName);
			intent.SetType(shareParams.MimeType);
			intent.PutExtra(Intent.ExtraStream, shareParams.Uri);
			if (shareParams.MetaData != null)
				intent.PutExtra(ExtraMetadata, shareParams.MetaData);
			return intent;
		}

		/// <summary>Opens Messenger to share the media (a new share).</summary>
		public static void ShareToMessenger(Activity activity, int requestCode, ShareToMessengerParams shareParams)
		{
			Log.ForContext("TAG", "MessengerUtils").Information("ShareToMessenger {Uri} {MimeType} (request {RequestCode})", shareParams.Uri, shareParams.MimeType, requestCode);
			activity.StartActivity(ShareIntent(shareParams));
		}

		/// <summary>Answers Messenger's reply flow: the media becomes the activity's result, and the activity finishes.</summary>
		public static void FinishShareToMessenger(Activity activity, ShareToMessengerParams shareParams)
		{
			Log.ForContext("TAG", "MessengerUtils").Information("FinishShareToMessenger {Uri} {MimeType}", shareParams.Uri, shareParams.MimeType);
			var result = ShareIntent(shareParams);
			result.Action = null;
			result.Package = null;
			activity.SetResult(Result.Ok, result);
			activity.Finish();
		}
	}
}
