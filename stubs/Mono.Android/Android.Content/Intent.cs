// Stand-in for Android's Android.Content.Intent: what to start (an activity class, or an action
// with data for another app) and its extras.
using System;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		MultipleTask = 0x08000000,
		ClearTop = 0x04000000,
		ForwardResult = 0x02000000,
		ClearWhenTaskReset = 0x00080000,
		NoAnimation = 0x00010000,
		ClearTask = 0x00008000,
		ReorderToFront = 0x00020000,
		GrantReadUriPermission = 0x00000001,
	}

	public partial class Intent : Java.Lang.Object, Android.OS.IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		Android.OS.Bundle _Extras;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			// The packageContext argument is ignored; only the class is kept, where Android also
			// takes the component's package from the context.
			Component = type;
		}

		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Package = other.Package;
			Component = other.Component;
			Flags = other.Flags;
			if (other._Extras != null)
				_Extras = new Android.OS.Bundle(other._Extras);
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string DataString
		{
			get { return Data == null ? null : Data.ToString(); }
		}

		/// <summary>The activity class the intent names, or null for an implicit intent.</summary>
		public Type Component { get; set; }

		public string Type { get; set; }

		public string Package { get; set; }

		public ActivityFlags Flags { get; set; }

		public Android.OS.Bundle Extras
		{
			get { return _Extras == null ? null : new Android.OS.Bundle(_Extras); }
		}

		Android.OS.Bundle EnsureExtras()
		{
			if (_Extras == null)
				_Extras = new Android.OS.Bundle();
			return _Extras;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetType(string type)
		{
			// Data is kept here; Android's setType clears any data set before it.
			Type = type;
			return this;
		}

		public Intent SetPackage(string packageName)
		{
			Package = packageName;
			return this;
		}

		public Intent PutExtra(string name, string value) { EnsureExtras().PutString(name, value); return this; }
		public Intent PutExtra(string name, bool value) { EnsureExtras().PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, int value) { EnsureExtras().PutInt(name, value); return this; }
		public Intent PutExtra(string name, long value) { EnsureExtras().PutLong(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { EnsureExtras().PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, Android.OS.IParcelable value) { EnsureExtras().PutParcelable(name, value); return this; }

		public bool HasExtra(string name)
		{
			return _Extras != null && _Extras.ContainsKey(name);
		}

		public string GetStringExtra(string name) { return _Extras == null ? null : _Extras.GetString(name); }
		public bool GetBooleanExtra(string name, bool defaultValue) { return _Extras == null ? defaultValue : _Extras.GetBoolean(name, defaultValue); }
		public Android.OS.IParcelable GetParcelableExtra(string name) { return _Extras == null ? null : _Extras.GetParcelable(name); }

		/// <summary>An ACTION_CHOOSER intent wrapping target, as Intent.createChooser builds it.</summary>
		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			// The target's URI grant flags and clip data are never copied to the chooser, unlike
			// Android's createChooser.
			chooser.PutExtra(ExtraIntent, target);
			if (title != null)
				chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public override string ToString()
		{
			return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "")
				+ (Component != null ? " cmp=" + Component.FullName : "") + (_Extras != null ? " " + _Extras : "") + " }";
		}
	}
}
