// Stand-in for Android's adapter views (Mono.Android): AdapterView, AbsListView, ListView and GridView take their
// rows from their adapter during layout — as many rows as fit on the screen from the first visible position, the
// last row on the bottom edge once scrolled to the end — reusing a position's previous row as convertView, and
// report item clicks, scrolls and recycled rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;
		const int DefaultRowHeight = 150;

		public AdapterView(Context context) : base(context) { }
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public partial class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		sealed class Observer : DataSetObserver
		{
			readonly AdapterView owner;
			public Observer(AdapterView owner) { this.owner = owner; }
			public override void OnChanged() { owner.DataChanged(); }
		}

		IListAdapter adapter;
		Observer observer;
		bool dataChanged = true;
		protected int firstPosition;
		readonly Dictionary<int, View> rows = new Dictionary<int, View>();
		int lastWidth = -1, lastHeight = -1, lastFirst = -1;

		public virtual IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null && observer != null) adapter.UnregisterDataSetObserver(observer);
				adapter = value;
				if (adapter != null) adapter.RegisterDataSetObserver(observer ?? (observer = new Observer(this)));
				firstPosition = 0;
				foreach (var r in rows.Values) OnRowRecycled(r);
				rows.Clear();
				RemoveAllViewsInLayout();
				DataChanged();
			}
		}

		void DataChanged()
		{
			dataChanged = true;
			UpdateEmptyStatus();
			RequestLayout();
		}

		View emptyView;
		public View EmptyView
		{
			get { return emptyView; }
			set { emptyView = value; UpdateEmptyStatus(); }
		}

		void UpdateEmptyStatus()
		{
			if (emptyView == null) return;
			var empty = adapter == null || adapter.Count == 0;
			emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
			Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
		}

		public int Count { get { return adapter?.Count ?? 0; } }
		public int FirstVisiblePosition { get { return firstPosition; } }
		public int LastVisiblePosition { get { return firstPosition + ChildCount - 1; } }
		public int SelectedItemPosition { get; private set; } = InvalidPosition;

		public virtual void SetSelection(int position)
		{
			SelectedItemPosition = position;
			SetFirst(position);
		}

		protected void SetFirst(int position)
		{
			var max = Math.Max(0, Count - 1);
			firstPosition = Math.Max(0, Math.Min(position, max));
			RequestLayout();
		}

		public int PointToPosition(int x, int y)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				var c = GetChildAt(i);
				if (x >= c.Left && x < c.Right && y >= c.Top && y < c.Bottom) return firstPosition + i;
			}
			return InvalidPosition;
		}

		/// <summary>The row view shown for a position, or null when it is off screen.</summary>
		public View GetRowView(int position)
		{
			return rows.TryGetValue(position, out var v) ? v : null;
		}

		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null) return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public override void AddView(View child, int index, LayoutParams @params) { throw new Java.Lang.UnsupportedOperationException("addView(View, int, LayoutParams) is not supported in AdapterView"); }
		public override void RemoveView(View view) { throw new Java.Lang.UnsupportedOperationException("removeView(View) is not supported in AdapterView"); }
		public override void RemoveAllViews() { throw new Java.Lang.UnsupportedOperationException("removeAllViews() is not supported in AdapterView"); }

		protected virtual int Columns { get { return 1; } }
		protected virtual void OnRowRecycled(View row) { }
		protected virtual void OnRowsLaidOut(bool changed) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(MinimumWidth, widthMeasureSpec), GetDefaultSize(MinimumHeight, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int width = r - l, height = b - t;
			var count = Count;
			if (firstPosition >= count) firstPosition = Math.Max(0, count - 1);
			var needed = dataChanged || width != lastWidth || height != lastHeight || firstPosition != lastFirst || (ChildCount == 0 && count > 0);
			if (!needed)
			{
				OnRowsLaidOut(false);
				return;
			}
			dataChanged = false;
			lastWidth = width; lastHeight = height; lastFirst = firstPosition;
			var old = new Dictionary<int, View>(rows);
			rows.Clear();
			RemoveAllViewsInLayout();
			var cols = Math.Max(1, Columns);
			var colWidth = Math.Max(1, width / cols);
			int y = 0, pos = firstPosition;
			var screenHeight = height > 0 ? height : DeviceState.ScreenHeight;
			while (adapter != null && pos < count && (y < screenHeight || pos == firstPosition))
			{
				var rowHeight = 0;
				for (int c = 0; c < cols && pos < count; c++, pos++)
				{
					// Only the row that last showed this same position is passed as convertView,
					// while Android hands over any scrapped row of the same view type.
					old.TryGetValue(pos, out var convert);
					var view = adapter.GetView(pos, convert, this);
					if (view == null) continue;
					if (view != convert && convert != null) OnRowRecycled(convert);
					old.Remove(pos);
					if (view.Parent is ViewGroup p && p != this) p.RemoveView(view);
					var lp = view.LayoutParameters ?? new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					AddViewInLayout(view, -1, lp);
					var hSpec = lp.Height >= 0 ? MeasureSpec.MakeMeasureSpec(lp.Height, MeasureSpecMode.Exactly) : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
					view.Measure(MeasureSpec.MakeMeasureSpec(colWidth, MeasureSpecMode.Exactly), hSpec);
					// A row that measures 0 high gets 150 px here, or a square cell of column
					// width in a grid, where Android would leave it 0 high.
					var h = view.MeasuredHeight > 0 ? view.MeasuredHeight : (cols > 1 ? colWidth : DefaultRowHeight);
					var x = c * colWidth;
					view.Layout(x, y, x + colWidth, y + h);
					rows[pos] = view;
					rowHeight = Math.Max(rowHeight, h);
				}
				y += rowHeight;
			}
			// As on Android, a list scrolled to its end stands with its last row on its bottom edge.
			if (firstPosition > 0 && pos >= count && y > screenHeight)
				foreach (var v in rows.Values) v.Layout(v.Left, v.Top - (y - screenHeight), v.Right, v.Bottom - (y - screenHeight));
			foreach (var row in old.Values) OnRowRecycled(row);
			OnRowsLaidOut(true);
		}
	}

	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }
	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

	public partial class AbsListView : AdapterView
	{
		public AbsListView(Context context) : base(context) { }
		public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public partial class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{ View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}

		public partial class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
			public AbsListView View { get; }
			public ScrollState ScrollState { get; }
		}

		public partial class RecyclerEventArgs : EventArgs
		{
			public RecyclerEventArgs(View view) { View = view; }
			public View View { get; }
		}

		public new partial class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
		}

		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
		public event EventHandler<RecyclerEventArgs> Recycler;

		public bool FastScrollEnabled { get; set; }
		public ChoiceMode ChoiceMode { get; set; }
		readonly HashSet<int> checkedItems = new HashSet<int>();
		public void SetItemChecked(int position, bool value)
		{
			if (value) { if (ChoiceMode != ChoiceMode.Multiple) checkedItems.Clear(); checkedItems.Add(position); }
			else checkedItems.Remove(position);
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }

		public void SmoothScrollToPosition(int position)
		{
			// Android scrolls smoothly and reports Fling, but this jumps so that the position
			// becomes the first visible row, or the last one when scrolling forward, and reports
			// TouchScroll and then Idle after the next layout.
			if (position < FirstVisiblePosition || (ChildCount > 0 && position > LastVisiblePosition)) ScrollBy(position < FirstVisiblePosition ? position : position - Math.Max(1, ChildCount) + 1);
		}

		/// <summary>Scrolls so that the given position is the first visible one, as a finger drag would.</summary>
		public void ScrollBy(int newFirst)
		{
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
			SetFirst(newFirst);
			pendingIdle = true;
		}

		/// <summary>Device helper: a finger swipe; up shows later rows, down earlier ones.</summary>
		public void DeviceScroll(bool towardsEnd)
		{
			var page = Math.Max(1, ChildCount - 1);
			var max = Math.Max(0, Count - Math.Max(1, ChildCount));
			ScrollBy(Math.Max(0, Math.Min(max, FirstVisiblePosition + (towardsEnd ? page : -page))));
		}

		bool pendingIdle;
		int lastFirst = -1, lastVisible = -1, lastTotal = -1;

		protected override void OnRowRecycled(View row)
		{
			Recycler?.Invoke(this, new RecyclerEventArgs(row));
		}

		protected override void OnRowsLaidOut(bool changed)
		{
			if (changed || FirstVisiblePosition != lastFirst || ChildCount != lastVisible || Count != lastTotal)
			{
				lastFirst = FirstVisiblePosition; lastVisible = ChildCount; lastTotal = Count;
				Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, Count));
			}
			if (pendingIdle)
			{
				pendingIdle = false;
				ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
			}
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
	}

	public partial class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(attrs); }
		public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Init(attrs); }

		void Init(IAttributeSet attrs)
		{
			if (!(attrs is XmlAttributeSet a)) return;
			var nc = ResourceTable.Resolve(a.Android("numColumns") ?? "");
			if (int.TryParse(nc, out var n)) numColumns = n;
		}

		int numColumns = 1;
		public int NumColumns
		{
			get { return numColumns; }
			set { numColumns = value; RequestLayout(); }
		}

		/// <summary>The width of one column as laid out (the screen width before the first layout).</summary>
		public int ColumnWidth
		{
			get
			{
				var w = Width > 0 ? Width : DeviceState.ScreenWidth;
				return Math.Max(1, w / Columns);
			}
		}

		protected override int Columns
		{
			get
			{
				// Auto_fit (-1) and any other non-positive count give two columns here, while
				// Android fits as many columns as the column width allows.
				return numColumns > 0 ? numColumns : 2;
			}
		}
	}
}
