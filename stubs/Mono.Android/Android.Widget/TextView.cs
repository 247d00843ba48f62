// Stand-in for Android's Android.Widget.TextView, EditText and Button (Mono.Android): text (android:text with
// @string references resolved), hint, size, colour, typeface and paint flags; EditText raises TextChanged when the
// user types.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class TextView : View
	{
		public TextView(Context context) : base(context) { Init(null); }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(attrs); }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(attrs); }

		string text = "";
		Paint paint;

		void Init(IAttributeSet attrs)
		{
			textSize = 14 * DeviceState.Density;
			if (!(attrs is XmlAttributeSet a)) return;
			var t = a.Android("text");
			if (t != null) text = ResourceTable.Resolve(t);
		}

		public virtual string Text
		{
			get { return text; }
			set
			{
				var old = text;
				text = value ?? "";
				// Only a real change reaches OnTextChanged here. Android notifies its text
				// watchers on every SetText, even when the new text is equal.
				if (old != text) OnTextChanged(old);
			}
		}

		protected virtual void OnTextChanged(string old) { }

		public Color TextColor { get; private set; } = Color.Black;
		public virtual void SetTextColor(Color color) { TextColor = color; }

		float textSize;
		public virtual float TextSize
		{
			get { return textSize; }
			set { textSize = value * DeviceState.Density; }
		}
		public virtual void SetTextSize(ComplexUnitType unit, float size)
		{
			switch (unit)
			{
				case ComplexUnitType.Px: textSize = size; break;
				// Every unit but Px is scaled as dp here, so Pt, In and Mm give sizes that differ
				// from Android's.
				default: textSize = size * DeviceState.Density; break;
			}
		}

		public virtual void SetShadowLayer(float radius, float dx, float dy, Color color) { }
		public virtual PaintFlags PaintFlags { get; set; }
		public Paint Paint { get { return paint ?? (paint = new Paint()); } }
		public Typeface Typeface { get; private set; }
		/// <summary>
		/// The style is ignored here. Android applies it, faking bold or italic when the typeface
		/// lacks them.
		/// </summary>
		public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
		public virtual void SetTypeface(Typeface tf) { Typeface = tf; }
		public virtual void SetSingleLine(bool singleLine) { }
		public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
		public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

		public override string ScreenText { get { return text; } }
	}

	public partial class EditText : TextView
	{
		/// <summary>
		/// Only the constructors that take attributes set Focusable here. An EditText on Android is
		/// focusable whichever constructor builds it.
		/// </summary>
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; }

		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
		public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

		protected override void OnTextChanged(string old)
		{
			TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(Text));
			AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
		}
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
	}
}

namespace Android.Text
{
	public partial class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text) { Text = text; }
		public string Text { get; }
	}

	public partial class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Method
{
	/// <summary>Namespace placeholder: the app imports Android.Text.Method without using its types.</summary>
	public static partial class NamespaceAnchor { }
}

namespace Android.Webkit
{
	/// <summary>Namespace placeholder: the app imports Android.Webkit without using its types.</summary>
	public static partial class NamespaceAnchor { }
}

namespace Android.Telephony
{
	/// <summary>Namespace placeholder: the app imports Android.Telephony without using its types.</summary>
	public static partial class NamespaceAnchor { }
}
