// Stand-in for the AuditApp rating prompt (AuditApp.Common, AuditApp.Android): counts the app's
// uses and asks the user to rate the app once the count reaches UsesUntilPrompt. The count and
// whether the prompt was shown persist in the "auditapp" shared preferences. The prompt is a dialog
// on the activity: its positive button rates (opens the app's Play Store page, a market:// intent
// that goes out of the app), its negative one puts it off (later).
using System;
using Android.Content;
using Serilog;

namespace AuditApp.Common
{
	/// <summary>Namespace placeholder: the app imports it without using its types.</summary>
	public static partial class NamespaceAnchor { }
}

namespace AuditApp.Android
{
	public sealed partial class AndroidPlaystoreAudit
	{
		const string PrefsName = "auditapp";
		const string UsesKey = "uses";
		const string PromptedKey = "prompted";

		static readonly AndroidPlaystoreAudit _Instance = new AndroidPlaystoreAudit();

		readonly object _Lock = new object();

		AndroidPlaystoreAudit()
		{
			UsesUntilPrompt = 5;
		}

		public static AndroidPlaystoreAudit Instance
		{
			get { return _Instance; }
		}

		public int UsesUntilPrompt { get; set; }

		/// <summary>Raised when the Play Store page can't be opened.</summary>
		public event EventHandler AppStoreNotFound;

		static ISharedPreferences Prefs(Context context)
		{
			return context.GetSharedPreferences(PrefsName, FileCreationMode.Private);
		}

		/// <summary>Counts one use; prompts once the count reaches UsesUntilPrompt, if not prompted before.</summary>
		public void Run(global::Android.App.Activity activity)
		{
			var prefs = Prefs(activity);
			int uses;
			bool prompted;
			lock (_Lock) {
				uses = prefs.GetInt(UsesKey, 0) + 1;
				prompted = prefs.GetBoolean(PromptedKey, false);
				prefs.Edit().PutInt(UsesKey, uses).Commit();
			}
			Log.ForContext("TAG", "AuditApp").Information("Run: use {Uses} of {UsesUntilPrompt}", uses, UsesUntilPrompt);
			if (!prompted && uses >= UsesUntilPrompt)
				ShowPrompt(activity);
		}

		public void ShowPrompt(global::Android.App.Activity activity)
		{
			lock (_Lock)
				Prefs(activity).Edit().PutBoolean(PromptedKey, true).Commit();
			Log.ForContext("TAG", "AuditApp").Information("Rating prompt shown on {Activity}", activity.GetType().Name);
			new global::Android.App.AlertDialog.Builder(activity)
				.SetTitle("Rate this app")
				.SetMessage("If you enjoy using this app, would you mind taking a moment to rate it?")
				.SetPositiveButton("Rate now", delegate { Rate(activity); })
				.SetNegativeButton("Later", delegate { })
				.Show();
		}

		/// <summary>The user chose to rate: the Play Store page of the app is opened.</summary>
		void Rate(global::Android.App.Activity activity)
		{
			try {
				var uri = global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName);
				activity.StartActivity(new Intent(Intent.ActionView, uri));
			} catch (Exception e) {
				Log.ForContext("TAG", "AuditApp").Warning("Play Store not found: {Message}", e.Message);
				AppStoreNotFound?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
