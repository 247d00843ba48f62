// Stand-in for core Android types (Context, Application, Intent, Bundle, Looper, Handler, Uri, Java.IO.File,
// Java.Lang.Runnable, attributes) that the `base` branch owns. TEMPORARY: only what the UI side needs to build
// and run before `base` is merged; this folder is deleted at that merge.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
	public partial interface IRunnable { void Run(); }
	public partial class Runnable : Object, IRunnable
	{
		readonly Action action;
		public Runnable(Action action) { this.action = action; }
		public virtual void Run() { action?.Invoke(); }
	}
	public partial class String : Object
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() { return value; }
	}
	public partial class Object
	{
		public static implicit operator Object(string s) { return s == null ? null : new String(s); }
		public static explicit operator string(Object o) { return o?.ToString(); }
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public partial class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}
}

namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = path; }
		public string AbsolutePath { get; }
	}
}

namespace Android.Net
{
	public partial class Uri : Java.Lang.Object
	{
		readonly string s;
		Uri(string s) { this.s = s; }
		public static Uri Parse(string s) { return new Uri(s); }
		public override string ToString() { return s; }
	}
}

namespace Android.OS
{
	public partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		public void PutString(string k, string v) { map[k] = v; }
		public string GetString(string k) { return map.TryGetValue(k, out var v) ? v as string : null; }
		public Java.Lang.Object Get(string k) { return map.TryGetValue(k, out var v) ? (v is string s ? (Java.Lang.Object)s : v as Java.Lang.Object) : null; }
	}

	public partial class Looper : Java.Lang.Object
	{
		[ThreadStatic] static Looper current;
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		public Thread Thread { get; private set; }
		public static Looper MainLooper { get; private set; }
		public static Looper MyLooper() { return current; }
		public static void Prepare() { current = new Looper { Thread = System.Threading.Thread.CurrentThread }; }
		public static void PrepareMainLooper() { Prepare(); MainLooper = current; }
		public static void Loop()
		{
			var l = current;
			foreach (var a in l.queue.GetConsumingEnumerable())
			{
				a();
			}
		}
		public void Quit() { queue.CompleteAdding(); }
		internal void Enqueue(Action a) { if (!queue.IsAddingCompleted) queue.Add(a); }
	}

	public partial class Handler : Java.Lang.Object
	{
		readonly Looper looper;
		public Handler() : this(Looper.MyLooper()) { }
		public Handler(Looper looper) { this.looper = looper; }
		public bool Post(Action a) { looper.Enqueue(a); return true; }
		public bool Post(Java.Lang.IRunnable r) { return Post(r.Run); }
		public bool PostDelayed(Action a, long ms)
		{
			if (ms <= 0) return Post(a);
			System.Threading.Tasks.Task.Delay((int)ms).ContinueWith(_ => looper.Enqueue(a));
			return true;
		}
	}
}

namespace Android.Content
{
	public partial class Context : Java.Lang.Object
	{
		public Context() { }
		public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";
		public const string WindowService = "window";
		public virtual Android.OS.Looper MainLooper { get { return Android.OS.Looper.MainLooper; } }
		public virtual string PackageName { get { return "com.standin.app"; } }
		public virtual Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.Shared; } }
		public virtual Context ApplicationContext { get { return Android.App.Application.Context; } }
		public virtual Java.Lang.Object GetSystemService(string name) { return UiSystemService(name); }
		public virtual void StartActivity(Intent intent) { Android.App.Activity.StartFromContext(this, intent); }
	}

	public partial class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionMain = "android.intent.action.MAIN";
		public Intent SetAction(string action) { Action = action; return this; }
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type) { ComponentType = type; }
		public Type ComponentType { get; set; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string DataString { get { return Data?.ToString(); } }
		public string Type { get; private set; }
		public Intent SetType(string t) { Type = t; return this; }
		public Intent PutExtra(string k, bool v) { extras[k] = v; return this; }
		public Intent PutExtra(string k, string v) { extras[k] = v; return this; }
		public Intent PutExtra(string k, Java.Lang.Object v) { extras[k] = v; return this; }
		public bool GetBooleanExtra(string k, bool d) { return extras.TryGetValue(k, out var v) && v is bool b ? b : d; }
		public string GetStringExtra(string k) { return extras.TryGetValue(k, out var v) ? v?.ToString() : null; }
		public Java.Lang.Object GetParcelableExtra(string k) { return extras.TryGetValue(k, out var v) ? v as Java.Lang.Object : null; }
		public IEnumerable<KeyValuePair<string, object>> ExtrasForDevice { get { return extras; } }
		public static Intent CreateChooser(Intent target, string title)
		{
			var i = new Intent(ActionChooser);
			i.PutExtra(ExtraIntent, target);
			i.PutExtra(ExtraTitle, title);
			return i;
		}
	}

	public enum TrimMemory { UiHidden = 20 }
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public partial class ApplicationAttribute : Attribute { }

	public partial class Application : Android.Content.Context
	{
		public Application() { }
		public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public static Android.Content.Context Context { get; set; }
		public virtual void OnCreate() { }
		public virtual void OnTrimMemory(Android.Content.TrimMemory level) { }
	}
}

namespace Java.Util
{
	public partial class Locale : Java.Lang.Object
	{
		readonly string tag;
		Locale(string tag) { this.tag = tag; }
		public static Locale Default { get { return new Locale("en_US"); } }
		public static Locale Us { get { return new Locale("en_US"); } }
		public override string ToString() { return tag; }
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0, Denied = -1 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public partial class GeneratedEnumAttribute : Attribute { }
}
