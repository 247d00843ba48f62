// Stand-in for Android's Android.Content.Context: the app's folders under the device's data
// folder, its package, resources, assets, shared preferences, main looper, and starting intents.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768,
		MultiProcess = 4,
	}

	public partial class Context : Java.Lang.Object
	{
		public const string WindowService = "window";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";

		public Context()
		{
		}

		public Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		static Java.IO.File Folder(params string[] parts)
		{
			var dir = Path.Combine(Android.App.Application.DeviceDataDir, Path.Combine(parts));
			Directory.CreateDirectory(dir);
			return new Java.IO.File(dir);
		}

		public virtual Context ApplicationContext
		{
			get { return Android.App.Application.Context; }
		}

		public virtual string PackageName
		{
			get { return Android.Content.PM.ApplicationInfo.Current.PackageName; }
		}

		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo
		{
			get { return Android.Content.PM.ApplicationInfo.Current; }
		}

		public virtual Android.Content.PM.PackageManager PackageManager
		{
			get { return Android.Content.PM.PackageManager.Instance; }
		}

		/// <summary>&lt;data&gt;/files</summary>
		public virtual Java.IO.File FilesDir
		{
			get { return Folder("files"); }
		}

		/// <summary>&lt;data&gt;/cache</summary>
		public virtual Java.IO.File CacheDir
		{
			get { return Folder("cache"); }
		}

		/// <summary>&lt;data&gt;/sdcard/Android/data/&lt;package&gt;/cache</summary>
		public virtual Java.IO.File ExternalCacheDir
		{
			get { return Folder("sdcard", "Android", "data", PackageName, "cache"); }
		}

		public virtual Android.Content.Res.Resources Resources
		{
			get { return Android.Content.Res.Resources.System; }
		}

		public virtual Android.Content.Res.AssetManager Assets
		{
			get { return Android.Content.Res.AssetManager.Instance; }
		}

		public virtual Android.OS.Looper MainLooper
		{
			get { return Android.OS.Looper.MainLooper; }
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public string GetString(int resId, params Java.Lang.Object[] formatArgs)
		{
			return Resources.GetString(resId, formatArgs);
		}

		/// <summary>The named preferences, kept in &lt;data&gt;/shared_prefs/&lt;name&gt;.xml.</summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			var dir = Path.Combine(Android.App.Application.DeviceDataDir, "shared_prefs");
			return SharedPreferences.Open(Path.Combine(dir, name + ".xml"));
		}

		/// <summary>Starts the activity or hands the intent to another app; see StartActivityCore.</summary>
		public virtual void StartActivity(Intent intent)
		{
			if (intent == null)
				throw new ArgumentNullException("intent");
			StartActivityCore(intent);
		}

		public virtual void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		/// <summary>Filled in by the activity stack (another part of this class): starts an activity of the app, or hands
		/// the intent to another app.</summary>
		partial void StartActivityCore(Intent intent);

		/// <summary>Intents that named no activity of the app (a URL to open, a share): what the device shows to the user.</summary>
		public static readonly SentIntentList SentIntents = new SentIntentList();

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			if (name == WindowService)
				return Android.Views.WindowManagerImpl.Instance;
			Java.Lang.Object service = null;
			GetSystemServiceCore(name, ref service);
			return service;
		}

		/// <summary>Filled in by the parts that provide the other system services (inflater, notifications...).</summary>
		partial void GetSystemServiceCore(string name, ref Java.Lang.Object service);
	}

	/// <summary>A thread-safe list of the intents sent out of the app, with an event for the device.</summary>
	public sealed partial class SentIntentList
	{
		readonly List<Intent> _Intents = new List<Intent>();

		public event Action<Intent> Sent;

		public void Add(Intent intent)
		{
			lock (_Intents)
				_Intents.Add(intent);
			Sent?.Invoke(intent);
		}

		public List<Intent> ToList()
		{
			lock (_Intents)
				return new List<Intent>(_Intents);
		}
	}
}
