// Stand-in for Android.Graphics basics that the `engine` branch owns. TEMPORARY: only what the UI side needs
// to build before `engine` is merged; this folder is deleted at that merge.
using System;

namespace Android.Graphics
{
	public partial struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
		public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
		public byte A { get { return (byte)(argb >> 24); } }
		public byte R { get { return (byte)(argb >> 16); } }
		public byte G { get { return (byte)(argb >> 8); } }
		public byte B { get { return (byte)argb; } }
		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Transparent { get { return new Color(0); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF888888)); } }
		public static explicit operator int(Color c) { return c.argb; }
		public int ToArgb() { return argb; }
	}

	public partial class Bitmap : Java.Lang.Object
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public void Recycle() { }
	}

	public partial class Canvas : Java.Lang.Object { }
	public partial class Paint : Java.Lang.Object
	{
		public bool SubpixelText { get; set; }
		public Color Color { get; set; }
		public float TextSize { get; set; }
	}
	public partial class Typeface : Java.Lang.Object { }
	public partial class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public int Width() { return Right - Left; }
		public int Height() { return Bottom - Top; }
	}
	public partial class Point : Java.Lang.Object
	{
		public int X, Y;
	}
	[Flags]
	public enum PaintFlags { UnderlineText = 8 }
}

namespace Android.Graphics
{
	public partial class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Multiply = 13, SrcAtop = 9 }
	}
	public partial class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeFile(string path) { return new Bitmap { Width = 1, Height = 1 }; }
	}
}

namespace Android.Graphics
{
	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
}
