// Stand-in for PullToRefresharp (the PullToRefresharp package): list and grid views that report a pull-down at
// their top as RefreshActivated, and the wrapper view the layouts put around them.
using System;
using Android.Content;
using Android.Util;

namespace PullToRefresharp.Android.Views
{
	public partial interface IPullToRefresharpView
	{
		event EventHandler RefreshActivated;
		void OnRefreshCompleted();
		bool IsRefreshing { get; }
	}

	public partial class ViewWrapper : global::Android.Widget.FrameLayout
	{
		public ViewWrapper(Context context) : base(context) { }
		public ViewWrapper(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewWrapper(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
	}
}

namespace PullToRefresharp.Android.Views.RefreshView
{
	/// <summary>Namespace placeholder: the app imports it without using its types.</summary>
	public static partial class NamespaceAnchor { }
}

namespace PullToRefresharp.Android.Base
{
	/// <summary>Namespace placeholder: the app imports it without using its types.</summary>
	public static partial class NamespaceAnchor { }
}

namespace PullToRefresharp.Android.Widget
{
	using PullToRefresharp.Android.Views;

	public partial class ListView : global::Android.Widget.ListView, IPullToRefresharpView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public event EventHandler RefreshActivated;
		public bool IsRefreshing { get; private set; }
		public void OnRefreshCompleted() { IsRefreshing = false; }

		/// <summary>Device helper: the user pulls the list down at its top.</summary>
		public bool DevicePull()
		{
			if (IsRefreshing || FirstVisiblePosition != 0) return false;
			IsRefreshing = true;
			RefreshActivated?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}

	public partial class GridView : global::Android.Widget.GridView, IPullToRefresharpView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public event EventHandler RefreshActivated;
		public bool IsRefreshing { get; private set; }
		public void OnRefreshCompleted() { IsRefreshing = false; }

		/// <summary>Device helper: the user pulls the grid down at its top.</summary>
		public bool DevicePull()
		{
			if (IsRefreshing || FirstVisiblePosition != 0) return false;
			IsRefreshing = true;
			RefreshActivated?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}
}
