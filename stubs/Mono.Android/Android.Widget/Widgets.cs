// Stand-in for Android's simple widgets (Mono.Android): ImageView, ImageButton, ProgressBar, CompoundButton,
// Switch, CheckBox, RadioButton, RadioGroup and Toast (toasts are recorded for the device to show).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(attrs); }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(attrs); }

		void Init(IAttributeSet attrs)
		{
			if (!(attrs is XmlAttributeSet a)) return;
			var src = a.Android("src");
			if (src != null)
			{
				var c = ResourceTable.ParseColor(src);
				if (c != null) drawable = new ColorDrawable(new Color(c.Value));
				else { var id = ResourceTable.ParseReference(src); if (id != 0) drawable = Drawable.FromResource(Resources, id); }
			}
		}

		Drawable drawable;
		public virtual Drawable Drawable { get { return drawable; } }
		public virtual void SetImageDrawable(Drawable d) { drawable = d; }
		public virtual void SetImageBitmap(Bitmap bm) { drawable = bm == null ? null : new BitmapDrawable(Resources, bm); }
		public virtual void SetImageResource(int resId) { drawable = resId == 0 ? null : Drawable.FromResource(Resources, resId); }
		public virtual void SetImageURI(Android.Net.Uri uri)
		{
			if (uri == null) { drawable = null; return; }
			var s = uri.ToString();
			var path = s.StartsWith("file://") ? new System.Uri(s).LocalPath : s;
			drawable = new BitmapDrawable(Resources, BitmapDrawable.Decode(path)) { ResourceName = System.IO.Path.GetFileName(path) };
		}

		public sealed partial class ScaleType : Java.Lang.Object
		{
			readonly string name;
			ScaleType(string name) { this.name = name; }
			public static readonly ScaleType Matrix = new ScaleType("MATRIX");
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public static readonly ScaleType Center = new ScaleType("CENTER");
			public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
			public override string ToString() { return name; }
		}

		public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;
		public virtual void SetScaleType(ScaleType type) { ImageScaleType = type; }
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
	}

	public partial class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { Init(attrs); }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(attrs); }

		void Init(IAttributeSet attrs)
		{
			if (!(attrs is XmlAttributeSet a)) return;
			if (int.TryParse(ResourceTable.Resolve(a.Android("max") ?? ""), out var m)) Max = m;
		}

		int progress;
		/// <summary>
		/// Lowering Max here leaves a larger Progress as it is. Android's ProgressBar cuts the
		/// progress down to the new maximum.
		/// </summary>
		public virtual int Max { get; set; } = 100;
		public virtual int Progress { get { return progress; } set { progress = Math.Max(0, Math.Min(Max, value)); } }
	}

	public partial class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}

		bool isChecked;
		bool broadcasting;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				if (broadcasting) return;
				broadcasting = true;
				try
				{
					CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
					OnCheckedChanged();
				}
				finally { broadcasting = false; }
			}
		}

		internal virtual void OnCheckedChanged() { }

		public virtual void Toggle() { Checked = !Checked; }

		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}
	}

	public partial class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		/// <summary>The track; the theme gives a switch a plain one.</summary>
		public Drawable TrackDrawable { get; set; } = new ColorDrawable(Color.Gray);
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		/// <summary>A radio button is only checked by a click, never unchecked.</summary>
		public override void Toggle() { if (!Checked) Checked = true; }

		internal override void OnCheckedChanged()
		{
			if (Checked && Parent is RadioGroup g) g.ChildChecked(this);
		}
	}

	public partial class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(RadioGroup group, int checkedId) { Group = group; CheckedId = checkedId; }
			public RadioGroup Group { get; }
			public int CheckedId { get; }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public int CheckedRadioButtonId { get; private set; } = -1;

		public void Check(int id)
		{
			if (id != -1 && id == CheckedRadioButtonId) return;
			var button = id == -1 ? null : FindViewById(id) as RadioButton;
			if (button != null) { button.Checked = true; return; }
			// Check(-1) here only resets CheckedRadioButtonId and raises CheckedChange, so the
			// checked button stays checked. Android's RadioGroup unchecks that button.
			SetChecked(id);
		}

		internal void ChildChecked(RadioButton button)
		{
			for (int i = 0; i < ChildCount; i++)
				if (GetChildAt(i) is RadioButton rb && rb != button && rb.Checked) rb.Checked = false;
			SetChecked(button.Id);
		}

		void SetChecked(int id)
		{
			CheckedRadioButtonId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
		}

		protected override void OnViewAdded(View child)
		{
			base.OnViewAdded(child);
			if (child is RadioButton rb && rb.Checked) ChildChecked(rb);
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public partial class Toast : Java.Lang.Object
	{
		string text;
		ToastLength duration;

		public Toast(Context context) { }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(context) { text = text, duration = duration };
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return MakeText(context, context.Resources.GetString(resId), duration);
		}

		public ToastLength Duration { get { return duration; } set { duration = value; } }

		public void Show()
		{
			// The end time counts from this call, so toasts shown together appear at the same
			// time. Android queues toasts and shows them one after another.
			var until = DateTime.UtcNow.AddMilliseconds(duration == ToastLength.Long ? 3500 : 2000);
			lock (DeviceState.Lock) DeviceState.Toasts.Add(new ToastRecord { Text = text, Until = until });
		}

		public void Cancel()
		{
			// Every recorded toast with the same text is removed, not only this one. Android
			// cancels just this toast.
			lock (DeviceState.Lock) DeviceState.Toasts.RemoveAll(t => t.Text == text);
		}
	}
}
