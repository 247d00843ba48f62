// Stand-in for the AuditApp rating prompt (AuditApp.Common, AuditApp.Android): counts the app's
// uses and asks the user to rate the app once the count reaches UsesUntilPrompt. The count and
// whether the prompt was shown persist in the "auditapp" shared preferences. A prompt is recorded
// (Prompts, PromptShown) so the device can show it; the device answers it with Rate, which opens
// the app's Play Store page (a market:// intent that goes out of the app), or Later.
using System;
using System.Collections.Generic;
using Android.Content;
using Serilog;

namespace AuditApp.Common
{
	/// <summary>A rating prompt as shown to the user.</summary>
	public sealed partial class AuditPrompt
	{
		public string PackageName { get; internal set; }
		public string ActivityName { get; internal set; }
		public int Uses { get; internal set; }
		public DateTime ShownAt { get; internal set; }
		public bool Answered { get; internal set; }
	}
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
		readonly List<AuditApp.Common.AuditPrompt> _Prompts = new List<AuditApp.Common.AuditPrompt>();
		global::Android.App.Activity _PromptActivity;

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

		/// <summary>Raised when a prompt is shown.</summary>
		public event Action<AuditApp.Common.AuditPrompt> PromptShown;

		public List<AuditApp.Common.AuditPrompt> Prompts
		{
			get { lock (_Lock) return new List<AuditApp.Common.AuditPrompt>(_Prompts); }
		}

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
			var prefs = Prefs(activity);
			var prompt = new AuditApp.Common.AuditPrompt {
				PackageName = activity.PackageName,
				ActivityName = activity.GetType().Name,
				ShownAt = DateTime.UtcNow,
			};
			lock (_Lock) {
				prompt.Uses = prefs.GetInt(UsesKey, 0);
				prefs.Edit().PutBoolean(PromptedKey, true).Commit();
				_Prompts.Add(prompt);
				_PromptActivity = activity;
			}
			Log.ForContext("TAG", "AuditApp").Information("Rating prompt shown on {Activity}", prompt.ActivityName);
			PromptShown?.Invoke(prompt);
		}

		/// <summary>The user chose to rate: the Play Store page of the app is opened.</summary>
		public void Rate()
		{
			var activity = Answer();
			if (activity == null)
				return;
			try {
				var uri = global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName);
				activity.StartActivity(new Intent(Intent.ActionView, uri));
			} catch (Exception e) {
				Log.ForContext("TAG", "AuditApp").Warning("Play Store not found: {Message}", e.Message);
				AppStoreNotFound?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>The user put the prompt off.</summary>
		public void Later()
		{
			Answer();
		}

		global::Android.App.Activity Answer()
		{
			lock (_Lock) {
				var activity = _PromptActivity;
				_PromptActivity = null;
				if (_Prompts.Count > 0)
					_Prompts[_Prompts.Count - 1].Answered = true;
				return activity;
			}
		}
	}
}
