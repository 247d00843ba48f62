// Stand-in for Android's Android.Animation (Mono.Android): animators set their end values and raise their end
// events on the UI thread right after Start (no frames are drawn on this phone).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.StandIn;

namespace Android.Animation
{
	public abstract partial class Animator : Java.Lang.Object
	{
		public event EventHandler AnimationStart;
		public event EventHandler AnimationEnd;
		public event EventHandler AnimationCancel;
		public virtual long Duration { get; set; } = 300;
		public virtual long StartDelay { get; set; }
		public bool IsRunning { get; private set; }
		int runId;

		public virtual Animator SetDuration(long duration) { Duration = duration; return this; }

		public virtual void Start()
		{
			var id = ++runId;
			IsRunning = true;
			Action finish = () =>
			{
				if (id != runId) return;
				AnimationStart?.Invoke(this, EventArgs.Empty);
				ApplyEnd();
				IsRunning = false;
				AnimationEnd?.Invoke(this, EventArgs.Empty);
			};
			// The start delay is capped at 200 ms and the end values are applied all at once,
			// unlike Android, which waits the full delay and animates over Duration.
			if (StartDelay > 0) DeviceState.PostDelayed(finish, Math.Min(StartDelay, 200)); else DeviceState.Post(finish);
		}

		public virtual void Cancel()
		{
			if (!IsRunning) return;
			runId++;
			IsRunning = false;
			AnimationCancel?.Invoke(this, EventArgs.Empty);
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}

		internal protected virtual void ApplyEnd() { }
	}

	public partial class ValueAnimator : Animator { }

	public partial class ObjectAnimator : ValueAnimator
	{
		Java.Lang.Object target;
		string propertyName;
		float[] values;

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
		{
			return new ObjectAnimator { target = target, propertyName = propertyName, values = values };
		}

		public new ObjectAnimator SetDuration(long duration) { Duration = duration; return this; }

		internal protected override void ApplyEnd()
		{
			if (target == null || values == null || values.Length == 0) return;
			var name = char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
			var p = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (p != null && p.CanWrite && p.PropertyType == typeof(float)) p.SetValue(target, values[values.Length - 1]);
		}
	}

	public partial class AnimatorSet : Animator
	{
		readonly List<Animator> children = new List<Animator>();

		public void PlayTogether(params Animator[] items) { children.AddRange(items); }

		public override Animator SetDuration(long duration)
		{
			Duration = duration;
			foreach (var c in children) c.Duration = duration;
			return this;
		}

		internal protected override void ApplyEnd()
		{
			foreach (var c in children) c.ApplyEnd();
		}
	}
}
