// Stand-in for Android's Android.Widget basics: ImageView, VideoView, AdapterView and
// RelativeLayout with its layout rules.
using System;

namespace Android.Widget
{
	/// <summary>RelativeLayout's rule verbs; the values index the array GetRules returns.</summary>
	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignBaseline = 4,
		AlignLeft = 5,
		AlignTop = 6,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
		StartOf = 16,
		EndOf = 17,
		AlignStart = 18,
		AlignEnd = 19,
		AlignParentStart = 20,
		AlignParentEnd = 21,
	}

	public partial class ImageView : Android.Views.View
	{
		public ImageView(Android.Content.Context context)
			: base(context)
		{
		}

		public ImageView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public ImageView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public virtual Android.Graphics.Drawables.Drawable Drawable { get; private set; }

		public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;

		public void SetScaleType(ScaleType scaleType)
		{
			ImageScaleType = scaleType;
		}

		/// <summary>How the image fits the view (a class of constants, as Xamarin binds the Java enum).</summary>
		public sealed partial class ScaleType : Java.Lang.Object
		{
			public static readonly ScaleType Matrix = new ScaleType("MATRIX");
			public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
			public static readonly ScaleType FitStart = new ScaleType("FIT_START");
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
			public static readonly ScaleType Center = new ScaleType("CENTER");
			public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
			public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");

			readonly string _Name;

			ScaleType(string name)
			{
				_Name = name;
			}

			public override string ToString()
			{
				return _Name;
			}
		}

		public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
		{
			Drawable = drawable;
		}

		public virtual void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
			SetImageDrawable(bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(Resources, bm));
		}
	}

	public partial class ProgressBar : Android.Views.View
	{
		public ProgressBar(Android.Content.Context context)
			: base(context)
		{
		}

		public ProgressBar(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public ProgressBar(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public virtual int Max { get; set; } = 100;

		public virtual int Progress { get; set; }
	}

	public partial class VideoView : Android.Views.View
	{
		public VideoView(Android.Content.Context context)
			: base(context)
		{
		}

		public VideoView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public VideoView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
	}

	public partial class AdapterView : Android.Views.ViewGroup
	{
		public AdapterView(Android.Content.Context context)
			: base(context)
		{
		}

		public AdapterView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public AdapterView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		/// <summary>As on Android, an adapter view's children come from its adapter.</summary>
		public override void RemoveAllViews()
		{
			throw new Java.Lang.UnsupportedOperationException("removeAllViews() is not supported in AdapterView");
		}
	}

	public partial class RelativeLayout : Android.Views.ViewGroup
	{
		public const int True = -1;

		public RelativeLayout(Android.Content.Context context)
			: base(context)
		{
		}

		public RelativeLayout(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public RelativeLayout(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public new partial class LayoutParams : Android.Views.ViewGroup.MarginLayoutParams
		{
			readonly int[] _Rules = new int[22];

			public LayoutParams(int width, int height)
				: base(width, height)
			{
			}

			public LayoutParams(Android.Views.ViewGroup.LayoutParams source)
				: base(source)
			{
			}

			public void AddRule(LayoutRules verb)
			{
				_Rules[(int)verb] = True;
			}

			public void AddRule(LayoutRules verb, int anchor)
			{
				_Rules[(int)verb] = anchor;
			}

			public void RemoveRule(LayoutRules verb)
			{
				_Rules[(int)verb] = 0;
			}

			/// <summary>The rules by verb: -1 (true) or an anchor id where set, 0 where not.</summary>
			public int[] GetRules()
			{
				return _Rules;
			}
		}
	}
}
