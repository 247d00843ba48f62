// Stand-in for Android's layouts (Mono.Android): FrameLayout, RelativeLayout (rules kept in its LayoutParams),
// LinearLayout (orientation, weight) and ScrollView, each making its own LayoutParams from XML attributes.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum LayoutRules
	{
		RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11,
		AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15,
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }

		public new partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public partial class RelativeLayout : ViewGroup
	{
		public const int True = -1;

		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }

		public new partial class LayoutParams : MarginLayoutParams
		{
			readonly int[] rules = new int[22];
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				if (source is LayoutParams r) Array.Copy(r.rules, rules, rules.Length);
			}
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				// Rules are read only from an XmlAttributeSet. Any other attribute set leaves
				// every rule at zero, while Android reads the rules from any AttributeSet.
				if (!(attrs is XmlAttributeSet a)) return;
				foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
				{
					var name = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
					if (rule == LayoutRules.RightOf) name = "layout_toRightOf";
					var v = a.Android(name);
					if (v == null) continue;
					rules[(int)rule] = v == "true" ? True : v == "false" ? 0 : ResourceTable.ParseReference(v);
				}
			}
			public void AddRule(LayoutRules verb) { rules[(int)verb] = True; }
			public int[] GetRules() { return rules; }
		}
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Init(attrs); }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Init(attrs); }

		void Init(IAttributeSet attrs)
		{
			// Only android:orientation is read here. Android's LinearLayout also applies
			// android:gravity and android:weightSum from XML.
			if (attrs is XmlAttributeSet a && a.Android("orientation") == "vertical") Orientation = Orientation.Vertical;
		}

		public Orientation Orientation { get; set; } = Orientation.Horizontal;
		/// <summary>
		/// Gravity starts at zero here, while Android's LinearLayout starts with start|top gravity.
		/// </summary>
		public GravityFlags Gravity { get; set; }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
		}
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }

		public new partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				if (source is LayoutParams l) { Weight = l.Weight; Gravity = l.Gravity; }
			}
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				// Only layout_weight is read here. Android also reads layout_gravity into Gravity.
				if (attrs is XmlAttributeSet a && float.TryParse(a.Android("layout_weight") ?? "", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var w)) Weight = w;
			}
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public partial class ScrollView : FrameLayout
	{
		/// <summary>
		/// Nothing here limits a ScrollView to one direct child. Android enforces that limit by
		/// throwing IllegalStateException when a second child is added.
		/// </summary>
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
	}
}
