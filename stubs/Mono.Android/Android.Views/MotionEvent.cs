// Stand-in for Android's Android.Views.MotionEvent, GestureDetector, GravityFlags and IMenuItem (Mono.Android):
// touches the device makes (down, move, up, cancel at a point and time) and fling detection from them.
using System;
using Android.Content;

namespace Android.Views
{
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 255 }

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Top = 48,
		Bottom = 80,
		Center = 17,
	}

	public partial class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		public MotionEvent(MotionEventActions action, float x, float y, long eventTime, long downTime)
		{
			Action = action; this.x = x; this.y = y; EventTime = eventTime; DownTime = downTime;
		}

		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked { get { return Action & MotionEventActions.Mask; } }
		public long EventTime { get; private set; }
		public long DownTime { get; private set; }
		public float GetX() { return x; }
		public float GetY() { return y; }
		public void Recycle() { }
	}

	public partial class GestureDetector : Java.Lang.Object
	{
		public partial interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public partial class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
		}

		/// <summary>
		/// These are fixed pixel values here; Android takes slop and minimum fling speed from
		/// ViewConfiguration, scaled to the screen density.
		/// </summary>
		const float TouchSlop = 24f;
		const float MinFlingVelocity = 150f;
		readonly IOnGestureListener listener;
		MotionEvent down, last;

		public GestureDetector(IOnGestureListener listener) { this.listener = listener; }
		public GestureDetector(Context context, IOnGestureListener listener) : this(listener) { }

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					down = last = e;
					return listener.OnDown(e);
				case MotionEventActions.Move:
					if (down == null) return false;
					var handled = false;
					if (Math.Abs(e.GetX() - down.GetX()) > TouchSlop || Math.Abs(e.GetY() - down.GetY()) > TouchSlop)
						handled = listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
					last = e;
					return handled;
				case MotionEventActions.Up:
					if (down == null) return false;
					var d = down;
					down = null;
					var dx = e.GetX() - d.GetX();
					var dy = e.GetY() - d.GetY();
					if (Math.Abs(dx) <= TouchSlop && Math.Abs(dy) <= TouchSlop) return listener.OnSingleTapUp(e);
					// Velocity uses only the last move and the up event, so 60 px in 20 ms gives
					// 3000 px/s, whereas Android tracks the whole gesture. OnLongPress and
					// OnShowPress never fire here.
					var seconds = Math.Max(1, e.EventTime - last.EventTime) / 1000f;
					var vx = (e.GetX() - last.GetX()) / seconds;
					var vy = (e.GetY() - last.GetY()) / seconds;
					if (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity)
						return listener.OnFling(d, e, vx, vy);
					return false;
				case MotionEventActions.Cancel:
					down = null;
					return false;
			}
			return false;
		}
	}

	public partial interface IMenuItem
	{
		int ItemId { get; }
	}
}
