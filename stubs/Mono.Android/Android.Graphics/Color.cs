// Stand-in for Android's Android.Graphics.Color, Rect, Typeface, TypefaceStyle and PorterDuff (Mono.Android): the
// values the views hold (text colours, backgrounds, fonts loaded from the app's assets).
using System;

namespace Android.Graphics
{
	public partial struct Color : IEquatable<Color>
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
		public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
		public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, (byte)255) { }
		public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }
		public byte A { get { return (byte)(argb >> 24); } }
		public byte R { get { return (byte)(argb >> 16); } }
		public byte G { get { return (byte)(argb >> 8); } }
		public byte B { get { return (byte)argb; } }
		public int ToArgb() { return argb; }
		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Transparent { get { return new Color(0); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF888888)); } }
		public static Color LightGray { get { return new Color(unchecked((int)0xFFCCCCCC)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
		public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
		public static explicit operator int(Color c) { return c.argb; }
		public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
		public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
		public bool Equals(Color other) { return argb == other.argb; }
		public override bool Equals(object obj) { return obj is Color c && c.argb == argb; }
		public override int GetHashCode() { return argb; }
		public override string ToString() { return "#" + ((uint)argb).ToString("X8"); }
		public static Color ParseColor(string colorString)
		{
			var c = Android.Content.Res.ResourceTable.ParseColor(colorString);
			if (c == null) throw new ArgumentException("Unknown color");
			return new Color(c.Value);
		}
	}

	public partial class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() { return Right - Left; }
		public int Height() { return Bottom - Top; }
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public partial class Typeface : Java.Lang.Object
	{
		/// <summary>The font file (asset path) this typeface came from, or null for the default.</summary>
		public string Source { get; private set; }
		public static readonly Typeface Default = new Typeface();

		/// <summary>A font from the app's assets; as on Android, a missing font file throws.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			// The file is only opened, never read as a font, so a file that isn't a font is
			// accepted here, where Android fails.
			using (mgr.Open(path)) { }
			return new Typeface { Source = path };
		}
	}

	public partial class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Clear = 0, Src = 1, Dst = 2, SrcOver = 3, SrcIn = 5, SrcAtop = 9, Multiply = 13, Screen = 14 }
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
}
