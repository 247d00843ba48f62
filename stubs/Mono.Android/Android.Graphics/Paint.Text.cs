// Stand-in for Android's Android.Graphics.Paint text settings (Mono.Android): colour, size, alignment,
// typeface and subpixel text, used when a Canvas draws text.
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Paint
	{
		public enum Align
		{
			Left,
			Center,
			Right,
		}

		public Color Color { get; set; } = Color.Black;

		public float TextSize { get; set; } = 12;

		public Align TextAlign { get; set; } = Align.Left;

		public Typeface Typeface { get; private set; }

		public bool SubpixelText
		{
			get { return (Flags & PaintFlags.SubpixelText) != 0; }
			set { Flags = value ? Flags | PaintFlags.SubpixelText : Flags & ~PaintFlags.SubpixelText; }
		}

		public Typeface SetTypeface(Typeface typeface)
		{
			Typeface = typeface;
			return typeface;
		}

		/// <summary>The font to draw text with: the typeface's asset file when it has one, else the default.</summary>
		internal SKFont SKFont
		{
			get {
				SKTypeface face = null;
				if (Typeface != null && Typeface.Source != null)
					face = SKTypeface.FromFile(System.IO.Path.Combine(Android.Content.Res.AssetManager.AssetsDir, Typeface.Source));
				return new SKFont(face ?? SKTypeface.Default, TextSize) { Subpixel = SubpixelText };
			}
		}
	}
}
