/*
 * Adds spacing around RecyclerView grid cells by setting each item's offsets from its column,
 * which is the adapter position modulo the span count.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace SelreBex.MiscUtilsXamarin
{
	public class GridSpacingItemDecoration: RecyclerView.ItemDecoration 
	{
		private int SpanCount { get; set; }
		private int Spacing { get; set; }
		private bool IncludeEdge { get; set; }

		public GridSpacingItemDecoration(int spanCount, int spacing, bool includeEdge) 
		{
			this.SpanCount = spanCount;
			this.Spacing = spacing;
			this.IncludeEdge = includeEdge;
		}

		public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
		{
			int position = parent.GetChildAdapterPosition (view); // item position
			int column = position % SpanCount; // item column

			// With edges, spanCount 3 and spacing 30, the columns get left/right offsets of 30/10,
			// 20/20 and 10/30. Every inner gap and both outer edges then total 30, and the integer
			// divisions truncate.
			if (IncludeEdge) {
				// spacing - column * ((1f / spanCount) * spacing)
				outRect.Left = Spacing - column * Spacing / SpanCount;
				// (column + 1) * ((1f / spanCount) * spacing)
				outRect.Right = (column + 1) * Spacing / SpanCount;

				if (position < SpanCount) { // top edge
					outRect.Top = Spacing;
				}
				outRect.Bottom = Spacing; // item bottom
			} else {
				// Without edges, the same case gives 0/20, 10/10 and 20/0: inner gaps are 30 and
				// the outer edges are 0.
				outRect.Left = column * Spacing / SpanCount;
				outRect.Right = Spacing - (column + 1) * Spacing / SpanCount;
				if (position >= SpanCount) {
					outRect.Top = Spacing; // item top
				}
			}
		}
	}
}
