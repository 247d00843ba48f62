// Stand-in for Android.Support.V4.View.ViewPager and PagerAdapter (Xamarin.Android.Support.v4): pages come from the
// adapter (the current one and its neighbours are made), only the current page is on screen, and changing the
// current page reports PageSelected.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }
		public abstract bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object);
		/// <summary>
		/// This stub throws .NET's NotSupportedException, while the library throws
		/// UnsupportedOperationException.
		/// </summary>
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) { throw new NotSupportedException("Required method InstantiateItem was not overridden"); }
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { throw new NotSupportedException("Required method DestroyItem was not overridden"); }
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual int GetItemPosition(Java.Lang.Object @object) { return PositionUnchanged; }

		public void RegisterDataSetObserver(DataSetObserver o) { observers.Add(o); }
		public void UnregisterDataSetObserver(DataSetObserver o) { observers.Remove(o); }
		public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToArray()) o.OnChanged(); }
	}

	public partial class ViewPager : ViewGroup
	{
		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public partial class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) { Position = position; }
			public int Position { get; }
		}

		public partial class PageScrollStateChangedEventArgs : EventArgs
		{
			public PageScrollStateChangedEventArgs(int state) { State = state; }
			public int State { get; }
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

		sealed class Observer : DataSetObserver
		{
			readonly ViewPager pager;
			public Observer(ViewPager pager) { this.pager = pager; }
			public override void OnChanged() { pager.DataChanged(); }
		}

		PagerAdapter adapter;
		Observer observer;
		int current;
		readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
		bool populating;

		/// <summary>
		/// Any value is accepted here, while the library raises values below 1 to 1. With 0 here,
		/// only the current page is made.
		/// </summary>
		public int OffscreenPageLimit { get; set; } = 1;

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null)
				{
					if (observer != null) adapter.UnregisterDataSetObserver(observer);
					adapter.StartUpdate(this);
					foreach (var kv in items.ToList()) adapter.DestroyItem(this, kv.Key, kv.Value);
					adapter.FinishUpdate(this);
					items.Clear();
				}
				adapter = value;
				current = 0;
				if (adapter != null) adapter.RegisterDataSetObserver(observer ?? (observer = new Observer(this)));
				RequestLayout();
			}
		}

		void DataChanged()
		{
			if (adapter == null) return;
			adapter.StartUpdate(this);
			foreach (var kv in items.ToList())
			{
				// Only PositionNone and positions past the end are handled. An item reported at a
				// new index keeps its old key, while the library moves it and keeps the current
				// page with its item.
				var pos = adapter.GetItemPosition(kv.Value);
				if (pos == PagerAdapter.PositionNone || kv.Key >= adapter.Count)
				{
					items.Remove(kv.Key);
					adapter.DestroyItem(this, kv.Key, kv.Value);
				}
			}
			adapter.FinishUpdate(this);
			if (current >= adapter.Count) current = Math.Max(0, adapter.Count - 1);
			RequestLayout();
		}

		public int CurrentItem
		{
			get { return current; }
			set { SetCurrentItem(value, false); }
		}

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count == 0) return;
			item = Math.Max(0, Math.Min(adapter.Count - 1, item));
			if (item == current && items.ContainsKey(item)) return;
			var changed = item != current;
			current = item;
			Populate();
			if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			RequestLayout();
		}

		void Populate()
		{
			if (adapter == null || populating) return;
			populating = true;
			try
			{
				// A count that changed without NotifyDataSetChanged is used as found, while the
				// library throws IllegalStateException for it.
				var count = adapter.Count;
				var lo = Math.Max(0, current - OffscreenPageLimit);
				var hi = Math.Min(count - 1, current + OffscreenPageLimit);
				adapter.StartUpdate(this);
				foreach (var kv in items.ToList())
				{
					if (kv.Key < lo || kv.Key > hi)
					{
						items.Remove(kv.Key);
						adapter.DestroyItem(this, kv.Key, kv.Value);
					}
				}
				for (int p = lo; p <= hi; p++)
					if (!items.ContainsKey(p)) items[p] = adapter.InstantiateItem(this, p);
				if (items.TryGetValue(current, out var primary)) adapter.SetPrimaryItem(this, current, primary);
				adapter.FinishUpdate(this);
			}
			finally { populating = false; }
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Populate();
			base.OnLayout(changed, l, t, r, b);
		}

		public override bool IsChildOnScreen(global::Android.Views.View child)
		{
			return adapter != null && items.TryGetValue(current, out var o) && adapter.IsViewFromObject(child, o);
		}

		/// <summary>Device helper: a finger swipe; left shows the next page, right the previous.</summary>
		public void DeviceSwipe(bool next)
		{
			PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(1));
			SetCurrentItem(current + (next ? 1 : -1), true);
			PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(0));
		}
	}
}
