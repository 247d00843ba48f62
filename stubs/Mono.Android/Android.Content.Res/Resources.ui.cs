// Stand-in for Android's Android.Content.Res.Resources, Configuration and Android.Util.DisplayMetrics
// (Mono.Android): values resolved from the app's resources (values/*.xml, layout and drawable files).
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.StandIn;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		static Resources shared;
		internal static Resources Shared { get { return shared ?? (shared = new Resources()); } }

		public virtual string GetString(int id)
		{
			var v = ResourceTable.GetValue(id);
			if (v == null) throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			return ResourceTable.Resolve(v);
		}

		public virtual float GetDimension(int id)
		{
			var v = ResourceTable.GetValue(id);
			if (v == null) throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x"));
			return ResourceTable.ParseDimension(v, 0);
		}

		public virtual int GetDimensionPixelSize(int id)
		{
			return (int)Math.Round(GetDimension(id));
		}

		public virtual Color GetColor(int id)
		{
			var c = ResourceTable.ParseColor(ResourceTable.GetValue(id));
			if (c == null) throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
			return new Color(c.Value);
		}

		public virtual int GetIdentifier(string name, string defType, string defPackage)
		{
			return ResourceTable.GetId(defType, name);
		}

		public virtual string GetResourceEntryName(int resid)
		{
			var n = ResourceTable.GetName(resid);
			if (n == null) throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
			return n;
		}

		public virtual Drawable GetDrawable(int id)
		{
			var d = Drawable.FromResource(this, id);
			if (d == null) throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
			return d;
		}

		DisplayMetrics metrics;
		public virtual DisplayMetrics DisplayMetrics
		{
			get
			{
				return metrics ?? (metrics = new DisplayMetrics
				{
					WidthPixels = DeviceState.ScreenWidth,
					HeightPixels = DeviceState.ScreenHeight,
					Density = DeviceState.Density,
					ScaledDensity = DeviceState.Density,
					DensityDpi = (int)(160 * DeviceState.Density),
				});
			}
		}

		Configuration configuration;
		public virtual Configuration Configuration { get { return configuration ?? (configuration = new Configuration()); } }

		public partial class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public partial class Configuration : Java.Lang.Object
	{
		/// <summary>A normal-size, long, portrait phone screen.</summary>
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal | ScreenLayout.LongYes;
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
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

namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public int DensityDpi { get; set; }
	}
}
