// Stand-in for Android's Android.Views.Animations (Mono.Android): a started animation reports start and end on the
// UI thread straight away (after its offset, capped short), so the app's end callbacks run; nothing is drawn.
using System;
using Android.StandIn;
using Android.Views;

namespace Android.Views.Animations
{
	public abstract partial class Animation : Java.Lang.Object
	{
		public partial interface IAnimationListener
		{
			void OnAnimationEnd(Animation animation);
			void OnAnimationRepeat(Animation animation);
			void OnAnimationStart(Animation animation);
		}

		public partial class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation) { Animation = animation; }
			public Animation Animation { get; }
		}
		public partial class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation) { Animation = animation; }
			public Animation Animation { get; }
		}

		IAnimationListener listener;
		int runId;
		public long Duration { get; set; }
		public long StartOffset { get; set; }
		public bool FillAfter { get; set; }
		public bool HasEnded { get; private set; }

		public event EventHandler<AnimationEndEventArgs> AnimationEnd;
		public event EventHandler<AnimationStartEventArgs> AnimationStart;

		public void SetAnimationListener(IAnimationListener l) { listener = l; }
		/// <summary>
		/// No end callback fires after Cancel here; Android's cancel reports the end of a started
		/// animation.
		/// </summary>
		public virtual void Cancel() { runId++; HasEnded = true; }
		public void Reset() { HasEnded = false; }

		protected virtual void ApplyEnd(View view) { }

		internal void Run(View view)
		{
			var id = ++runId;
			HasEnded = false;
			Action end = () =>
			{
				if (id != runId) return;
				listener?.OnAnimationStart(this);
				AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
				if (FillAfter) ApplyEnd(view);
				HasEnded = true;
				view.AnimationFinished(this);
				listener?.OnAnimationEnd(this);
				AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
			};
			// Duration is ignored: start and end are reported together after at most 200 ms of
			// offset, unlike Android.
			if (StartOffset > 0) DeviceState.PostDelayed(end, Math.Min(StartOffset, 200)); else DeviceState.Post(end);
		}
	}

	public partial class AlphaAnimation : Animation
	{
		readonly float from, to;
		public AlphaAnimation(float fromAlpha, float toAlpha) { from = fromAlpha; to = toAlpha; }
		protected override void ApplyEnd(View view) { view.Alpha = to; }
	}
}
