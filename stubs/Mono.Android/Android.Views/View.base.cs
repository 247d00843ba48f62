// Stand-in for Android's Android.Views.View and ViewGroup: the basics of a view (its context,
// id, tag, background, layout parameters, measuring and layout) and a group's children.
using System;
using System.Collections.Generic;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648,
	}

	public partial interface IViewParent : Android.Runtime.IJavaObject
	{
	}

	public partial class View : Java.Lang.Object
	{
		public View(Android.Content.Context context)
		{
			Context = context;
		}

		public View(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: this(context)
		{
		}

		public View(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: this(context)
		{
		}

		public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public Android.Content.Context Context { get; private set; }

		public virtual int Id { get; set; }

		public virtual Java.Lang.Object Tag { get; set; }

		public virtual Android.Graphics.Drawables.Drawable Background { get; set; }

		public virtual ViewStates Visibility { get; set; }

		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

		public IViewParent Parent { get; internal set; }

		public Android.Content.Res.Resources Resources
		{
			get { return Context == null ? Android.Content.Res.Resources.System : Context.Resources; }
		}

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }

		public int Width
		{
			get { return Right - Left; }
		}

		public int Height
		{
			get { return Bottom - Top; }
		}

		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }

		public bool IsLayoutRequested { get; private set; }

		protected virtual int SuggestedMinimumWidth
		{
			get { return 0; }
		}

		protected virtual int SuggestedMinimumHeight
		{
			get { return 0; }
		}

		public virtual void RequestLayout()
		{
			IsLayoutRequested = true;
			var parent = Parent as View;
			if (parent != null && !parent.IsLayoutRequested)
				parent.RequestLayout();
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec),
				GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		/// <summary>As View.getDefaultSize: the spec's size unless the spec is unspecified.</summary>
		public static int GetDefaultSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec)) {
			case MeasureSpecMode.AtMost:
			case MeasureSpecMode.Exactly:
				return MeasureSpec.GetSize(measureSpec);
			default:
				return size;
			}
		}

		public virtual void Layout(int l, int t, int r, int b)
		{
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l;
			Top = t;
			Right = r;
			Bottom = b;
			IsLayoutRequested = false;
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		/// <summary>Queues the action on the UI thread's main loop.</summary>
		public bool Post(Action action)
		{
			return new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);
		}

		public static partial class MeasureSpec
		{
			const int ModeMask = 0x3 << 30;

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & ~ModeMask) | ((int)mode & ModeMask);
			}

			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & ModeMask);
			}

			public static int GetSize(int measureSpec)
			{
				return measureSpec & ~ModeMask;
			}
		}
	}

	public partial class ViewGroup : View, IViewParent
	{
		readonly List<View> _Children = new List<View>();

		public ViewGroup(Android.Content.Context context)
			: base(context)
		{
		}

		public ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public int ChildCount
		{
			get { return _Children.Count; }
		}

		public View GetChildAt(int index)
		{
			return index >= 0 && index < _Children.Count ? _Children[index] : null;
		}

		public int IndexOfChild(View child)
		{
			return _Children.IndexOf(child);
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1, child.LayoutParameters);
		}

		public virtual void AddView(View child, int index)
		{
			AddView(child, index, child.LayoutParameters);
		}

		public virtual void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (@params != null)
				child.LayoutParameters = @params;
			if (index < 0 || index > _Children.Count)
				_Children.Add(child);
			else
				_Children.Insert(index, child);
			child.Parent = this;
			RequestLayout();
		}

		public virtual void RemoveView(View view)
		{
			if (_Children.Remove(view)) {
				view.Parent = null;
				RequestLayout();
			}
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in _Children)
				child.Parent = null;
			_Children.Clear();
			RequestLayout();
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source)
				: this(source.Width, source.Height)
			{
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height)
				: base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source)
				: base(source)
			{
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
