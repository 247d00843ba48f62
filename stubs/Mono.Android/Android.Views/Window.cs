// Stand-in for Android's Android.Views.Window (Mono.Android): an activity's (or
// dialog's) window holds the decor view with the content frame (android:id/content) that SetContentView fills.
using System;
using Android.Content;
using Android.StandIn;
using Android.Widget;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Fullscreen = 0x400,
	}

	/// <summary>The root of a window's view tree (stand-in for the framework's DecorView).</summary>
	public partial class DecorView : FrameLayout
	{
		public DecorView(Context context, Window window) : base(context)
		{
			Window = window;
			LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		}
		public Window Window { get; }

		public override void RequestLayout()
		{
			base.RequestLayout();
			Window?.ScheduleLayout();
		}
	}

	public partial class Window : Java.Lang.Object
	{
		readonly Context context;
		readonly DecorView decor;
		readonly FrameLayout content;
		bool layoutScheduled;

		public Window(Context context)
		{
			this.context = context;
			decor = new DecorView(context, this);
			content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
			content.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			decor.AddView(content);
		}

		public Context Context { get { return context; } }
		public View DecorView { get { return decor; } }
		public ViewGroup ContentParent { get { return content; } }
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }
		public void ClearFlags(WindowManagerFlags flags) { Flags &= ~flags; }

		public void SetContentView(int layoutResID)
		{
			content.RemoveAllViews();
			LayoutInflater.From(context).Inflate(layoutResID, content, true);
		}

		public void SetContentView(View view)
		{
			content.RemoveAllViews();
			// Android's window always gives the view match_parent for both sizes in this overload,
			// but this stub keeps the view's own layout params when it has any.
			content.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public void SetContentView(View view, ViewGroup.LayoutParams @params)
		{
			content.RemoveAllViews();
			content.AddView(view, @params);
		}

		public View FindViewById(int id) { return decor.FindViewById(id); }

		internal void ScheduleLayout()
		{
			if (layoutScheduled || Android.OS.Looper.MainLooper == null) return;
			layoutScheduled = true;
			DeviceState.Post(PerformLayout);
		}

		/// <summary>Measures and lays out the whole tree at screen size (adapter views make their rows here).</summary>
		public void PerformLayout()
		{
			layoutScheduled = false;
			int w = DeviceState.ScreenWidth, h = DeviceState.ScreenHeight;
			decor.Measure(View.MeasureSpec.MakeMeasureSpec(w, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly));
			decor.Layout(0, 0, w, h);
		}
	}
}
