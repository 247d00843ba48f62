// Stand-in for Android's Android.OS.Looper: a thread's message queue. The main looper is the
// device's main loop: one dedicated thread that runs everything queued for the UI.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public partial class Looper : Java.Lang.Object
	{
		[ThreadStatic]
		static Looper _ThreadLooper;

		static readonly object _MainLock = new object();
		static Looper _MainLooper;

		readonly Queue<Action> _Queue = new Queue<Action>();
		bool _Quit;

		Looper()
		{
		}

		/// <summary>The thread this looper runs on.</summary>
		public Java.Lang.Thread Thread { get; private set; }

		internal System.Threading.Thread ManagedThread { get; private set; }

		/// <summary>The main looper; its thread is started on first use and runs until the process ends.</summary>
		public static Looper MainLooper
		{
			get {
				lock (_MainLock) {
					if (_MainLooper == null) {
						var ready = new ManualResetEventSlim(false);
						var thread = new System.Threading.Thread(() => {
							Prepare();
							_MainLooper = _ThreadLooper;
							SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(_ThreadLooper));
							ready.Set();
							Loop();
						});
						thread.Name = "main";
						thread.IsBackground = true;
						thread.Start();
						ready.Wait();
					}
					return _MainLooper;
				}
			}
		}

		public static Looper MyLooper()
		{
			return _ThreadLooper;
		}

		public static void Prepare()
		{
			if (_ThreadLooper != null)
				throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
			_ThreadLooper = new Looper();
			_ThreadLooper.ManagedThread = System.Threading.Thread.CurrentThread;
		}

		/// <summary>Runs the current thread's queue until Quit is called.</summary>
		public static void Loop()
		{
			var looper = _ThreadLooper;
			if (looper == null)
				throw new Java.Lang.RuntimeException("No Looper; Looper.Prepare() wasn't called on this thread.");
			while (true) {
				Action next;
				lock (looper._Queue) {
					while (looper._Queue.Count == 0 && !looper._Quit)
						Monitor.Wait(looper._Queue);
					if (looper._Quit)
						return;
					next = looper._Queue.Dequeue();
				}
				try {
					next();
				} catch (Exception e) {
					Android.StandIn.DeviceState.ReportCrash(e);
				}
			}
		}

		public void Quit()
		{
			lock (_Queue) {
				_Quit = true;
				Monitor.PulseAll(_Queue);
			}
		}

		public bool IsCurrentThread
		{
			get { return System.Threading.Thread.CurrentThread == ManagedThread; }
		}

		internal bool Enqueue(Action action)
		{
			lock (_Queue) {
				if (_Quit)
					return false;
				_Queue.Enqueue(action);
				Monitor.PulseAll(_Queue);
				return true;
			}
		}
	}

	/// <summary>Posts async continuations back to a looper, as the main thread's context does on Android.</summary>
	public partial class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper _Looper;

		public LooperSynchronizationContext(Looper looper)
		{
			_Looper = looper;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_Looper.Enqueue(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (_Looper.IsCurrentThread) {
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim(false)) {
				Exception error = null;
				_Looper.Enqueue(() => {
					try {
						d(state);
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set();
					}
				});
				done.Wait();
				if (error != null)
					throw error;
			}
		}

		public override SynchronizationContext CreateCopy()
		{
			return new LooperSynchronizationContext(_Looper);
		}
	}
}
