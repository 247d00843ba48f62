// Stand-in for Android.Support.V4.Widget.DrawerLayout (Xamarin.Android.Support.v4): the main content plus drawers
// (children with layout_gravity start/left or end/right) that open and close, reporting the drawer states the app
// listens to. A closed drawer is off screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public static partial class GravityCompat
	{
		public const int Start = 0x00800003;
	}
}

namespace Android.Support.V4.Widget
{
	public partial class DrawerLayout : ViewGroup
	{
		public const int StateIdle = 0;
		public const int StateDragging = 1;
		public const int StateSettling = 2;

		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public partial interface IDrawerListener : Android.Runtime.IJavaObject
		{
			void OnDrawerClosed(global::Android.Views.View drawerView);
			void OnDrawerOpened(global::Android.Views.View drawerView);
			void OnDrawerSlide(global::Android.Views.View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		public partial class DrawerStateChangedEventArgs : EventArgs
		{
			public DrawerStateChangedEventArgs(int newState) { NewState = newState; }
			public int NewState { get; }
		}

		public partial class DrawerOpenedEventArgs : EventArgs
		{
			public DrawerOpenedEventArgs(global::Android.Views.View drawerView) { DrawerView = drawerView; }
			public global::Android.Views.View DrawerView { get; }
		}

		public partial class DrawerClosedEventArgs : EventArgs
		{
			public DrawerClosedEventArgs(global::Android.Views.View drawerView) { DrawerView = drawerView; }
			public global::Android.Views.View DrawerView { get; }
		}

		public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;
		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

		IDrawerListener listener;
		readonly HashSet<global::Android.Views.View> open = new HashSet<global::Android.Views.View>();

		public void SetDrawerListener(IDrawerListener l) { listener = l; }

		IEnumerable<IDrawerListener> All()
		{
			if (listener != null) yield return listener;
		}

		public new partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams d) Gravity = d.Gravity; }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				var g = (attrs as XmlAttributeSet)?.Android("layout_gravity");
				switch (g)
				{
					// Start and end are fixed to left and right here, while the library resolves
					// them by layout direction, so in a right-to-left layout start is the right
					// edge.
					case "start": case "left": Gravity = (int)GravityFlags.Left; break;
					case "end": case "right": Gravity = (int)GravityFlags.Right; break;
				}
			}
			public int Gravity { get; set; }
		}

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }

		static bool Left(int gravity) { return (gravity & 0x7) == (int)GravityFlags.Left; }
		static bool Right(int gravity) { return (gravity & 0x7) == (int)GravityFlags.Right; }

		bool IsDrawer(global::Android.Views.View child)
		{
			var g = (child.LayoutParameters as LayoutParams)?.Gravity ?? 0;
			return Left(g) || Right(g);
		}

		global::Android.Views.View FindDrawer(int gravity)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				var c = GetChildAt(i);
				var g = (c.LayoutParameters as LayoutParams)?.Gravity ?? 0;
				if ((Left(gravity) && Left(g)) || (Right(gravity) && Right(g))) return c;
			}
			return null;
		}

		public override bool IsChildOnScreen(global::Android.Views.View child) { return !IsDrawer(child) || open.Contains(child); }

		public bool IsDrawerOpen(int drawerGravity) { var d = FindDrawer(drawerGravity); return d != null && open.Contains(d); }
		public bool IsDrawerOpen(global::Android.Views.View drawer) { return open.Contains(drawer); }

		public void OpenDrawer(int gravity)
		{
			var d = FindDrawer(gravity);
			if (d == null) throw new ArgumentException("No drawer view found with gravity " + gravity);
			OpenDrawer(d);
		}

		/// <summary>
		/// Any view is accepted here, while the library throws IllegalArgumentException when the
		/// view is not a drawer.
		/// </summary>
		public void OpenDrawer(global::Android.Views.View drawer) { Move(drawer, true); }
		/// <summary>
		/// A missing drawer is ignored here, while the library throws IllegalArgumentException, as
		/// it does when opening.
		/// </summary>
		public void CloseDrawer(int gravity) { var d = FindDrawer(gravity); if (d != null) CloseDrawer(d); }
		public void CloseDrawer(global::Android.Views.View drawer) { Move(drawer, false); }

		/// <summary>The drawer settles open or closed on the UI thread, as the slide animation ends on a phone.</summary>
		void Move(global::Android.Views.View drawer, bool toOpen)
		{
			if (open.Contains(drawer) == toOpen) return;
			State(StateSettling);
			DeviceState.Post(() =>
			{
				if (toOpen) open.Add(drawer); else open.Remove(drawer);
				// One slide callback at offset 1 or 0 covers the whole move, while the library
				// reports a series of offsets as the drawer slides.
				foreach (var l in All()) l.OnDrawerSlide(drawer, toOpen ? 1f : 0f);
				if (toOpen)
				{
					foreach (var l in All()) l.OnDrawerOpened(drawer);
					DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
				}
				else
				{
					foreach (var l in All()) l.OnDrawerClosed(drawer);
					DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
				}
				State(StateIdle);
			});
		}

		void State(int s)
		{
			foreach (var l in All()) l.OnDrawerStateChanged(s);
			DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(s));
		}

		/// <summary>Device helper: a finger drag of the drawer (a swipe right opens the start drawer, left closes it).</summary>
		public void DeviceSwipe(bool left)
		{
			var d = FindDrawer((int)GravityFlags.Left) ?? FindDrawer((int)GravityFlags.Right);
			if (d == null) return;
			var isStart = Left((d.LayoutParameters as LayoutParams).Gravity);
			var opening = isStart ? !left : left;
			if (open.Contains(d) == opening) return;
			State(StateDragging);
			Move(d, opening);
		}
	}
}
