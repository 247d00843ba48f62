// Stand-in for the value side of Android's Android.Content.Res.Resources and Configuration (Mono.Android):
// dimensions, colours and drawables resolved from the app's resources (values/*.xml, drawable files).
using System;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
	public partial class Resources
	{
		public virtual float GetDimension(int id)
		{
			var v = ResourceTable.GetValue(id);
			if (v == null) throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x"));
			return ResourceTable.ParseDimension(v, 0);
		}

		public virtual Color GetColor(int id)
		{
			var c = ResourceTable.ParseColor(ResourceTable.GetValue(id));
			if (c == null) throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
			return new Color(c.Value);
		}

		public virtual Drawable GetDrawable(int id)
		{
			var d = Drawable.FromResource(this, id);
			if (d == null) throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
			return d;
		}
	}

	public partial class Configuration
	{
		/// <summary>A normal-size, long, portrait phone screen.</summary>
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal | ScreenLayout.LongYes;
	}

	[Flags]
	public enum ScreenLayout
	{
		SizeSmall = 1,
		SizeNormal = 2,
		SizeLarge = 3,
		SizeXlarge = 4,
		SizeMask = 15,
		LongNo = 16,
		LongYes = 32,
	}
}
