// Stand-in for Android's Android.App.Service and IntentService (Mono.Android), and Context.StartService: a started
// service of the app is made, gets OnCreate and OnStartCommand on the UI thread; an IntentService handles each
// intent on its worker thread and stops itself when done (OnDestroy).
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Name { get; set; }
		public string Permission { get; set; }
		public bool Enabled { get; set; } = true;
	}

	public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

	[Flags]
	public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public partial class Service : Context
	{
		public Service() { }
		public Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Application Application { get { return Application.Context as Application; } }
		internal bool Destroyed;

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
		public virtual IBinder OnBind(Intent intent) { return null; }
		public virtual void OnDestroy() { }

		public void StopSelf()
		{
			if (Destroyed) return;
			Destroyed = true;
			DeviceState.Post(OnDestroy);
		}
	}

	public abstract partial class IntentService : Service
	{
		readonly object sync = new object();
		int pending;

		protected IntentService() { }
		protected IntentService(string name) { }

		protected abstract void OnHandleIntent(Intent intent);

		public override StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId)
		{
			lock (sync) pending++;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				lock (sync)
				{
					try { OnHandleIntent(intent); }
					catch (Exception e) { DeviceState.ReportCrash(e); }
					if (--pending == 0) StopSelf();
				}
			});
			return StartCommandResult.NotSticky;
		}
	}
}

namespace Android.OS
{
	public partial interface IBinder : Android.Runtime.IJavaObject { }
}

namespace Android.Content
{
	public partial class Context
	{
		/// <summary>Starts a service of the app named by the intent (on the UI thread, after the current work).</summary>
		public virtual Java.Lang.Object StartService(Intent service)
		{
			var type = service?.Component;
			if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type)) return null;
			DeviceState.Post(() =>
			{
				var s = (Android.App.Service)Activator.CreateInstance(type, true);
				s.OnCreate();
				s.OnStartCommand(service, 0, 1);
			});
			return new Android.App.ComponentNameStandIn(type);
		}
	}
}
