// Stand-in for Android's Android.App.Activity: a screen. Here only its basics: the lifecycle
// methods, its intent and result, and running work on the UI thread.
using System;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	public partial class Activity : Android.Content.Context
	{
		public Activity()
		{
		}

		public Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public virtual Android.Content.Intent Intent { get; set; }

		public Application Application
		{
			get { return Android.App.Application.Context as Application; }
		}

		public bool IsFinishing { get; protected set; }

		public Result ResultCode { get; private set; }

		public Android.Content.Intent ResultData { get; private set; }

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Android.Content.Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
		{
		}

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
			ResultData = null;
		}

		public void SetResult(Result resultCode, Android.Content.Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		/// <summary>Runs the action at once on the UI thread, else queues it on the main loop.</summary>
		public void RunOnUiThread(Action action)
		{
			var main = Android.OS.Looper.MainLooper;
			if (main.IsCurrentThread)
				action();
			else
				main.Enqueue(action);
		}

		public void RunOnUiThread(Java.Lang.IRunnable action)
		{
			RunOnUiThread(action.Run);
		}
	}
}
