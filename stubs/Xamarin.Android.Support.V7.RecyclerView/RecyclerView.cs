// Stand-in for Android.Support.V7.Widget.RecyclerView (Xamarin.Android.Support.v7.RecyclerView): only the item
// decoration hook (GridSpacingItemDecoration) and the adapter position of a child.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
	public partial class RecyclerView : ViewGroup
	{
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>The adapter position of a child: its index among the children.</summary>
		public int GetChildAdapterPosition(View child) { return IndexOfChild(child); }

		public abstract partial class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
		}

		public partial class State : Java.Lang.Object { }
	}
}
