// Stand-in for Android's Android.Views.View (Mono.Android): a node of the view tree with id, visibility, text of
// its own kind, click/touch/long-click listeners, a plain measure/layout pass and the XML attributes it was
// inflated with (android:id, visibility, clickable, onClick, padding).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public partial interface IViewParent : Android.Runtime.IJavaObject
	{
		IViewParent Parent { get; }
		void RequestLayout();
	}

	public partial class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr)
		{
			Context = context;
			if (attrs is XmlAttributeSet x) ApplyAttributes(x);
		}
		public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; private set; }
		public Resources Resources { get { return Context?.Resources ?? Resources.System; } }
		public virtual int Id { get; set; } = -1;
		public virtual Java.Lang.Object Tag { get; set; }

		ViewStates visibility = ViewStates.Visible;
		public virtual ViewStates Visibility
		{
			get { return visibility; }
			set { if (visibility != value) { visibility = value; RequestLayout(); } }
		}
		public virtual float Alpha { get; set; } = 1f;
		public virtual float TranslationX { get; set; }
		public virtual float TranslationY { get; set; }
		public virtual float ScaleX { get; set; } = 1f;
		public virtual float ScaleY { get; set; } = 1f;
		public virtual float Rotation { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Clickable { get; set; }
		public virtual bool LongClickable { get; set; }
		public virtual bool Pressed { get; set; }
		public virtual bool Focusable { get; set; }
		public virtual bool KeepScreenOn { get; set; }
		public virtual bool VerticalScrollBarEnabled { get; set; } = true;

		public IViewParent Parent { get; internal set; }
		public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }

		ViewGroup.LayoutParams layoutParams;
		public virtual ViewGroup.LayoutParams LayoutParameters
		{
			get { return layoutParams; }
			set { layoutParams = value; RequestLayout(); }
		}

		internal void SetLayoutParamsQuiet(ViewGroup.LayoutParams p) { layoutParams = p; }

		Drawable background;
		public virtual Drawable Background
		{
			get { return background; }
			set { background = value; }
		}
		public virtual void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
		public virtual void SetBackgroundResource(int resid) { Background = resid == 0 ? null : Drawable.FromResource(Resources, resid); }

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
			RequestLayout();
		}

		/// <summary>The android:onClick handler name from the layout, if any.</summary>
		internal string OnClickMethodName;

		void ApplyAttributes(XmlAttributeSet a)
		{
			var id = a.Android("id");
			if (id != null) Id = ResourceTable.ParseReference(id);
			switch (a.Android("visibility"))
			{
				case "gone": visibility = ViewStates.Gone; break;
				case "invisible": visibility = ViewStates.Invisible; break;
			}
			if (a.Android("clickable") == "true") Clickable = true;
			var onClick = a.Android("onClick");
			if (onClick != null) { OnClickMethodName = onClick; Clickable = true; }
			var pad = a.Android("padding");
			if (pad != null) { var p = (int)ResourceTable.ParseDimension(pad, 0); PaddingLeft = PaddingTop = PaddingRight = PaddingBottom = p; }
		}

		// ---- finding views ----

		public View FindViewById(int id)
		{
			if (id == -1) return null;
			return FindViewTraversal(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		protected internal virtual View FindViewTraversal(int id)
		{
			return Id == id ? this : null;
		}

		/// <summary>This view and all views below it, depth first.</summary>
		public virtual IEnumerable<View> SelfAndDescendants()
		{
			yield return this;
		}

		// ---- listeners ----

		public partial interface IOnLongClickListener { bool OnLongClick(View v); }
		public partial interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

		public partial class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}

		IOnLongClickListener longClickListener;
		IOnTouchListener touchListener;
		EventHandler click;
		EventHandler<TouchEventArgs> touch;

		public event EventHandler Click
		{
			add { click += value; Clickable = true; }
			remove { click -= value; }
		}
		public event EventHandler<TouchEventArgs> Touch
		{
			add { touch += value; }
			remove { touch -= value; }
		}

		public virtual void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; if (l != null) LongClickable = true; }
		public virtual void SetOnTouchListener(IOnTouchListener l) { touchListener = l; }
		public bool HasOnClickListeners { get { return click != null; } }

		public virtual bool PerformClick()
		{
			if (click != null) { click(this, EventArgs.Empty); return true; }
			if (OnClickMethodName != null) { InvokeOnClickMethod(); return true; }
			return false;
		}

		/// <summary>android:onClick="Name": the method of the hosting activity marked [Export("Name")] (or so named).</summary>
		void InvokeOnClickMethod()
		{
			object target = Context;
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			MethodInfo found = null;
			for (var t = target.GetType(); t != null && found == null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					var export = m.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType.Name == "ExportAttribute");
					var name = export != null && export.ConstructorArguments.Count > 0 ? export.ConstructorArguments[0].Value as string : null;
					if (name == OnClickMethodName) { found = m; break; }
				}
			}
			if (found == null)
				found = target.GetType().GetMethods(flags).FirstOrDefault(m => m.Name == OnClickMethodName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(View)));
			if (found == null)
				throw new InvalidOperationException("Could not find method " + OnClickMethodName + "(View) in the activity " + target.GetType().Name + " for android:onClick on view " + ResourceTable.GetName(Id));
			try
			{
				// An exported method with no parameters is called with no arguments here; Android
				// needs a method that takes one View.
				found.Invoke(target, found.GetParameters().Length == 1 ? new object[] { this } : new object[0]);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		public virtual bool PerformLongClick()
		{
			if (longClickListener != null) return longClickListener.OnLongClick(this);
			return false;
		}

		bool longPressConsumed;

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			// The listener and the Touch event are kept apart here and both are tried, listener
			// first. In Xamarin, adding the event sets the single touch-listener slot, so either
			// one replaces the other.
			if (Enabled && touchListener != null && touchListener.OnTouch(this, e)) return true;
			if (Enabled && touch != null)
			{
				var args = new TouchEventArgs(true, e);
				touch(this, args);
				if (args.Handled) return true;
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			var clickable = Clickable || LongClickable;
			if (!Enabled) return clickable;
			if (!clickable) return false;
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					Pressed = true;
					longPressConsumed = false;
					break;
				// Move events are ignored here, so an up event always clicks a pressed view even
				// if the finger left it. Android drops the press once the touch leaves the view's
				// bounds.
				case MotionEventActions.Up:
					var wasPressed = Pressed;
					Pressed = false;
					if (wasPressed && !longPressConsumed) PerformClick();
					break;
				case MotionEventActions.Cancel:
					Pressed = false;
					break;
			}
			return true;
		}

		/// <summary>Device helper: a press held long enough to be a long press (after a Down event).</summary>
		public bool DeviceLongPress()
		{
			var handled = LongClickable && PerformLongClick();
			if (handled) longPressConsumed = true;
			return handled;
		}

		// ---- measure / layout ----

		public static partial class MeasureSpec
		{
			public const int Unspecified = 0;
			public const int AtMost = unchecked((int)0x80000000);
			public const int Exactly = 0x40000000;
			const int ModeMask = unchecked((int)0xC0000000);
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return (size & ~ModeMask) | ((int)mode & ModeMask); }
			public static int GetSize(int spec) { return spec & ~ModeMask; }
			public static MeasureSpecMode GetMode(int spec) { return (MeasureSpecMode)(spec & ModeMask); }
		}

		int measuredWidth, measuredHeight;
		public int MeasuredWidth { get { return measuredWidth; } }
		public int MeasuredHeight { get { return measuredHeight; } }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width { get { return Right - Left; } }
		public int Height { get { return Bottom - Top; } }
		public virtual int MinimumWidth { get; set; }
		public virtual int MinimumHeight { get; set; }
		bool layoutRequested = true;

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>
		/// The background's size is not counted here; Android takes the larger of the minimum and
		/// the background's minimum size.
		/// </summary>
		protected virtual int SuggestedMinimumWidth { get { return MinimumWidth; } }
		protected virtual int SuggestedMinimumHeight { get { return MinimumHeight; } }

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			this.measuredWidth = measuredWidth;
			this.measuredHeight = measuredHeight;
		}

		public static int GetDefaultSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost:
				case MeasureSpecMode.Exactly:
					return MeasureSpec.GetSize(measureSpec);
				default:
					return size;
			}
		}

		public virtual void Layout(int l, int t, int r, int b)
		{
			var changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			// Here OnSizeChanged always gets 0 for the old size, and it also runs when only the
			// position moved. Android passes the previous width and height and calls it only when
			// the size changed.
			if (changed) OnSizeChanged(r - l, b - t, 0, 0);
			OnLayout(changed, l, t, r, b);
			layoutRequested = false;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		public virtual void RequestLayout()
		{
			layoutRequested = true;
			Parent?.RequestLayout();
		}

		protected internal virtual void OnFinishInflate() { }
		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			// The whole screen is reported here; Android leaves out the area covered by system
			// bars and the soft keyboard.
			outRect.Left = 0; outRect.Top = 0;
			outRect.Right = DeviceState.ScreenWidth; outRect.Bottom = DeviceState.ScreenHeight;
		}

		// ---- posting and animation ----

		public bool Post(Action action) { DeviceState.Post(action); return true; }
		public bool Post(Java.Lang.IRunnable action) { DeviceState.Post(action.Run); return true; }
		public bool PostDelayed(Action action, long delayMillis) { DeviceState.PostDelayed(action, delayMillis); return true; }
		public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) { DeviceState.PostDelayed(action.Run, delayMillis); return true; }

		ViewPropertyAnimator animator;
		public ViewPropertyAnimator Animate() { return animator ?? (animator = new ViewPropertyAnimator(this)); }

		public Android.Views.Animations.Animation Animation { get; private set; }
		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation.Run(this);
		}
		public virtual void ClearAnimation()
		{
			var a = Animation;
			Animation = null;
			a?.Cancel();
		}
		internal void AnimationFinished(Android.Views.Animations.Animation a) { if (Animation == a) Animation = null; }

		/// <summary>What the device shows as the view's text (TextView text; empty for plain views).</summary>
		public virtual string ScreenText { get { return null; } }
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		AtMost = unchecked((int)0x80000000),
		Exactly = 0x40000000,
	}
}
