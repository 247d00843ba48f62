// Stand-in for Android's Android.Views.ViewGroup and its LayoutParams (Mono.Android): children kept in order,
// layout params made from the layout_* XML attributes, and a plain measure/layout pass over the children.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	public partial class ViewGroup : View, IViewParent
	{
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		readonly List<View> children = new List<View>();

		public int ChildCount { get { return children.Count; } }
		public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
		public int IndexOfChild(View child) { return children.IndexOf(child); }

		public virtual void AddView(View child) { AddView(child, -1); }
		public virtual void AddView(View child, int index)
		{
			var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
			AddView(child, index, lp);
		}
		public virtual void AddView(View child, LayoutParams @params) { AddView(child, -1, @params); }
		public virtual void AddView(View child, int width, int height)
		{
			var lp = GenerateDefaultLayoutParams();
			lp.Width = width; lp.Height = height;
			AddView(child, -1, lp);
		}
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			// Android throws Java.Lang.IllegalStateException here, but this stub throws the .NET
			// InvalidOperationException with the same message.
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params);
			AddViewInLayout(child, index, child.LayoutParameters);
			RequestLayout();
		}

		/// <summary>Adds a child without asking for a new layout (used by adapter views while laying out rows).</summary>
		protected internal void AddViewInLayout(View child, int index, LayoutParams @params)
		{
			child.SetLayoutParamsQuiet(CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params));
			if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
			child.Parent = this;
			OnViewAdded(child);
		}

		protected internal void RemoveAllViewsInLayout()
		{
			foreach (var c in children.ToList()) { c.Parent = null; OnViewRemoved(c); }
			children.Clear();
		}

		protected virtual void OnViewAdded(View child) { }
		protected virtual void OnViewRemoved(View child) { }

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view)) { view.Parent = null; OnViewRemoved(view); RequestLayout(); }
		}
		public virtual void RemoveAllViews()
		{
			foreach (var c in children.ToList()) { c.Parent = null; OnViewRemoved(c); }
			children.Clear();
			RequestLayout();
		}

		protected internal override View FindViewTraversal(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToList())
			{
				var v = c.FindViewTraversal(id);
				if (v != null) return v;
			}
			return null;
		}

		public override IEnumerable<View> SelfAndDescendants()
		{
			yield return this;
			foreach (var c in children.ToList())
				foreach (var v in c.SelfAndDescendants())
					yield return v;
		}

		IViewParent IViewParent.Parent { get { return Parent; } }

		/// <summary>Stand-in helper for the device: whether a child is on screen (a closed drawer, another pager
		/// page are not).</summary>
		public virtual bool IsChildOnScreen(View child) { return true; }

		public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected virtual LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) { return p; }
		protected virtual bool CheckLayoutParams(LayoutParams p) { return p != null; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var w = GetDefaultSize(MinimumWidth, widthMeasureSpec);
			var h = GetDefaultSize(MinimumHeight, heightMeasureSpec);
			SetMeasuredDimension(w, h);
			foreach (var c in children.ToList())
			{
				if (c.Visibility == ViewStates.Gone) continue;
				var lp = c.LayoutParameters;
				c.Measure(ChildSpec(lp?.Width ?? LayoutParams.WrapContent, w), ChildSpec(lp?.Height ?? LayoutParams.WrapContent, h));
			}
		}

		/// <summary>
		/// Unlike Android's getChildMeasureSpec, this ignores padding and the parent's own measure
		/// mode, so a wrap_content child always gets AtMost of the parent's full measured size.
		/// </summary>
		protected static int ChildSpec(int want, int available)
		{
			if (want >= 0) return MeasureSpec.MakeMeasureSpec(want, MeasureSpecMode.Exactly);
			if (want == LayoutParams.MatchParent) return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.Exactly);
			return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.AtMost);
		}

		/// <summary>
		/// Android's ViewGroup leaves OnLayout abstract. Here every child that is not Gone is
		/// placed at the top-left corner at its measured size, and margins and the given bounds are
		/// ignored.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			foreach (var c in children.ToList())
			{
				if (c.Visibility == ViewStates.Gone) continue;
				c.Layout(0, 0, c.MeasuredWidth, c.MeasuredHeight);
			}
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
			/// <summary>
			/// A missing layout_width or layout_height gives WrapContent here, where Android
			/// throws.
			/// </summary>
			public LayoutParams(Context c, IAttributeSet attrs)
			{
				var a = attrs as XmlAttributeSet;
				Width = Size(a?.Android("layout_width"));
				Height = Size(a?.Android("layout_height"));
			}
			protected static int Size(string raw)
			{
				switch (raw)
				{
					case null: return WrapContent;
					case "match_parent": case "fill_parent": return MatchParent;
					case "wrap_content": return WrapContent;
					default: return (int)ResourceTable.ParseDimension(raw, WrapContent);
				}
			}
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams m) { LeftMargin = m.LeftMargin; TopMargin = m.TopMargin; RightMargin = m.RightMargin; BottomMargin = m.BottomMargin; }
			}
			/// <summary>
			/// Only layout_marginBottom is read, while Android also reads layout_margin and the
			/// other side margins.
			/// </summary>
			public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				var a = attrs as XmlAttributeSet;
				if (a == null) return;
				var bottom = a.Android("layout_marginBottom");
				if (bottom != null) BottomMargin = (int)ResourceTable.ParseDimension(bottom, 0);
			}
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
		}
	}
}
