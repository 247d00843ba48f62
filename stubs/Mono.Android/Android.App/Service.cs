// Stand-in for Android's Android.App.Service, Android.App.IntentService and ServiceAttribute
// (Mono.Android): a component without a screen. The device keeps one instance of each started
// service; Context.StartService creates it and hands it the intent (OnStart, on the main loop).
// An IntentService runs OnHandleIntent for each intent, one after another, on its worker thread,
// and stops itself when none is left.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Name { get; set; }
	}

	public partial class Service : Android.Content.Context
	{
		public Service()
		{
		}

		public Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public virtual void OnCreate()
		{
		}

		/// <summary>Called on the main loop with each intent that starts the service.</summary>
		public virtual void OnStart(Android.Content.Intent intent, int startId)
		{
		}

		public virtual void OnDestroy()
		{
		}

		/// <summary>Stops the service: it is destroyed, and the next StartService creates a new one.</summary>
		public void StopSelf()
		{
			if (Android.Content.Context.ForgetService(this))
				OnDestroy();
		}
	}

	public abstract partial class IntentService : Service
	{
		readonly Queue<Android.Content.Intent> _Pending = new Queue<Android.Content.Intent>();
		bool _Working;

		protected IntentService()
		{
		}

		protected IntentService(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public override void OnStart(Android.Content.Intent intent, int startId)
		{
			lock (_Pending) {
				_Pending.Enqueue(intent);
				if (_Working)
					return;
				_Working = true;
			}
			var worker = new Thread(Work);
			worker.Name = "IntentService[" + GetType().Name + "]";
			worker.IsBackground = true;
			worker.Start();
		}

		void Work()
		{
			while (true) {
				Android.Content.Intent next;
				lock (_Pending) {
					if (_Pending.Count == 0) {
						_Working = false;
						break;
					}
					next = _Pending.Dequeue();
				}
				try {
					OnHandleIntent(next);
				} catch (Exception e) {
					Console.Error.WriteLine(GetType().Name + ".OnHandleIntent: uncaught exception: " + e);
				}
			}
			new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => {
				lock (_Pending) {
					if (_Working || _Pending.Count > 0)
						return;
				}
				StopSelf();
			});
		}

		protected abstract void OnHandleIntent(Android.Content.Intent intent);
	}
}
