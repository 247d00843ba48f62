// Stand-in for Android's Android.Graphics.Drawables (Mono.Android): drawables the views hold — colours, bitmaps
// (from the app's drawable files or the app's own bitmaps), transitions and state lists.
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class Drawable : Java.Lang.Object
	{
		public partial interface ICallback : Android.Runtime.IJavaObject { }
		public virtual ICallback Callback { get; set; }
		public virtual int Alpha { get; set; } = 255;
		/// <summary>The resource name this drawable was loaded from (shown by the device), if any.</summary>
		public string ResourceName { get; internal set; }
		public Color? ColorFilter { get; private set; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; }

		/// <summary>The drawable behind a drawable or colour resource id, or null.</summary>
		public static Drawable FromResource(Resources res, int id)
		{
			var type = ResourceTable.GetTypeName(id);
			var name = ResourceTable.GetName(id);
			if (type == "color")
			{
				var c = ResourceTable.ParseColor(ResourceTable.GetValue(id));
				return c == null ? null : new ColorDrawable(new Color(c.Value)) { ResourceName = name };
			}
			var file = ResourceTable.FindFile(type ?? "drawable", name);
			if (file == null) return null;
			if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) return new StateListDrawable { ResourceName = name };
			return new BitmapDrawable(res, file) { ResourceName = name };
		}
	}

	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public partial class BitmapDrawable : Drawable
	{
		Bitmap bitmap;
		readonly string file;

		public BitmapDrawable() { }
		public BitmapDrawable(Bitmap bitmap) { this.bitmap = bitmap; }
		public BitmapDrawable(Resources res, Bitmap bitmap) { this.bitmap = bitmap; }
		internal BitmapDrawable(Resources res, string file) { this.file = file; }

		/// <summary>The bitmap, decoded from the drawable file on first use.</summary>
		public Bitmap Bitmap
		{
			get
			{
				if (bitmap == null && file != null) bitmap = Decode(file);
				return bitmap;
			}
		}

		internal static Bitmap Decode(string file)
		{
			return BitmapFactory.DecodeFile(file);
		}
	}

	public partial class TransitionDrawable : Drawable
	{
		readonly Drawable[] layers;
		public TransitionDrawable(Drawable[] layers) { this.layers = layers; }
		public bool CrossFadeEnabled { get; set; }
		/// <summary>0 while the first layer shows, 1 once the transition to the second ran.</summary>
		public int Shown { get; private set; }
		public Drawable GetDrawable(int index) { return layers[index]; }
		public void StartTransition(int durationMillis) { Shown = 1; }
	}

	public partial class StateListDrawable : Drawable
	{
		readonly List<KeyValuePair<int[], Drawable>> states = new List<KeyValuePair<int[], Drawable>>();
		public void AddState(int[] stateSet, Drawable drawable) { states.Add(new KeyValuePair<int[], Drawable>(stateSet, drawable)); }
	}
}
