// Stand-in for Android's Android.OS.Handler: posts work to a looper's queue.
using System;
using System.Threading.Tasks;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		readonly Looper _Looper;

		/// <summary>A handler for the current thread's looper.</summary>
		public Handler()
		{
			_Looper = Looper.MyLooper();
			if (_Looper == null)
				throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
		}

		public Handler(Looper looper)
		{
			if (looper == null)
				throw new ArgumentNullException("looper");
			_Looper = looper;
		}

		public Looper Looper
		{
			get { return _Looper; }
		}

		public bool Post(Action action)
		{
			return _Looper.Enqueue(action);
		}

		public bool Post(Java.Lang.IRunnable runnable)
		{
			return _Looper.Enqueue(runnable.Run);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			if (delayMillis <= 0)
				return Post(action);
			// Always true here, as the later enqueue's result is dropped; Android returns false
			// for a quitting looper.
			Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => _Looper.Enqueue(action));
			return true;
		}
	}
}
