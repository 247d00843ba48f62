// Stand-in for Android's Android.Views.ViewPropertyAnimator (Mono.Android): the target values are applied and the
// end action runs on the UI thread right after the start delay (no frames are drawn on this phone).
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.Views
{
	public partial class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;
		readonly List<Action> pending = new List<Action>();
		Java.Lang.IRunnable endAction;
		long startDelay, duration = 300;
		bool scheduled;

		internal ViewPropertyAnimator(View view) { this.view = view; }

		ViewPropertyAnimator Set(Action a) { pending.Add(a); Schedule(); return this; }

		public ViewPropertyAnimator Alpha(float value) { return Set(() => view.Alpha = value); }
		public ViewPropertyAnimator TranslationX(float value) { return Set(() => view.TranslationX = value); }
		public ViewPropertyAnimator TranslationY(float value) { return Set(() => view.TranslationY = value); }
		public ViewPropertyAnimator ScaleX(float value) { return Set(() => view.ScaleX = value); }
		public ViewPropertyAnimator ScaleY(float value) { return Set(() => view.ScaleY = value); }
		public ViewPropertyAnimator Rotation(float value) { return Set(() => view.Rotation = value); }
		public ViewPropertyAnimator SetDuration(long d) { duration = d; return this; }
		public ViewPropertyAnimator SetStartDelay(long d) { startDelay = d; return this; }
		public ViewPropertyAnimator WithLayer() { return this; }
		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { endAction = runnable; Schedule(); return this; }
		public long Duration { get { return duration; } }

		public void Start() { Run(); }

		public void Cancel()
		{
			pending.Clear();
			endAction = null;
		}

		void Schedule()
		{
			if (scheduled) return;
			scheduled = true;
			DeviceState.Post(() => { if (scheduled) Run(); });
		}

		void Run()
		{
			scheduled = false;
			var sets = pending.ToArray();
			pending.Clear();
			var end = endAction;
			endAction = null;
			if (sets.Length == 0 && end == null) return;
			Action finish = () =>
			{
				foreach (var s in sets) s();
				end?.Run();
			};
			// Unlike Android, the values jump at once with no frames or easing, the duration is
			// ignored, and the start delay is capped at 200 ms.
			if (startDelay > 0) DeviceState.PostDelayed(finish, Math.Min(startDelay, 200)); else DeviceState.Post(finish);
			startDelay = 0;
		}
	}
}
