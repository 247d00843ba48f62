// Stand-in for Android's Android.Content.PM.PackageManager.QueryIntentActivities, ResolveInfo and ActivityInfo
// (Mono.Android): the activities of the phone's other apps that take an intent, matched by action and MIME type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
	}

	public partial class PackageManager
	{
		/// <summary>The share targets installed on the phone: package, activity, label, action, MIME types taken.</summary>
		static readonly (string Package, string Activity, string Label, string Action, string[] Types)[] OtherApps =
		{
			("com.google.android.gm", "com.google.android.gm.ComposeActivityGmail", "Gmail", Intent.ActionSend, new[] { "*/*" }),
			("com.android.mms", "com.android.mms.ui.ComposeMessageActivity", "Messaging", Intent.ActionSend, new[] { "text/*", "image/*", "video/*" }),
			("com.google.android.apps.photos", "com.google.android.apps.photos.upload.UploadActivity", "Photos", Intent.ActionSend, new[] { "image/*", "video/*" }),
			("com.android.bluetooth", "com.android.bluetooth.opp.BluetoothOppLauncherActivity", "Bluetooth", Intent.ActionSend, new[] { "*/*" }),
		};

		/// <summary>The other apps' activities whose action is the intent's and that take its MIME type.</summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			return OtherApps
				.Where(a => a.Action == intent.Action && (intent.Package == null || intent.Package == a.Package)
					&& a.Types.Any(t => MimeMatches(t, intent.Type)))
				.Select(a => new ResolveInfo(new ActivityInfo { PackageName = a.Package, Name = a.Activity }, a.Label))
				.ToList();
		}

		static bool MimeMatches(string pattern, string type)
		{
			if (type == null || pattern == "*/*")
				return true;
			if (pattern.EndsWith("/*", StringComparison.Ordinal))
				return type.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase);
			return string.Equals(pattern, type, StringComparison.OrdinalIgnoreCase);
		}
	}

	public partial class ActivityInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }

		public string Name { get; set; }
	}

	public partial class ResolveInfo : Java.Lang.Object
	{
		readonly string _Label;

		public ResolveInfo(ActivityInfo activityInfo, string label)
		{
			ActivityInfo = activityInfo;
			_Label = label;
		}

		public ActivityInfo ActivityInfo { get; set; }

		public string LoadLabel(PackageManager pm)
		{
			return _Label;
		}

		/// <summary>The app's icon: a plain drawable named after the package.</summary>
		public Android.Graphics.Drawables.Drawable LoadIcon(PackageManager pm)
		{
			return new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Gray) { ResourceName = ActivityInfo.PackageName };
		}
	}
}
