// Stand-in for Android's Android.Graphics.Paint and PaintFlags (Mono.Android), over an SKPaint.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
		UnderlineText = 8,
		StrikeThruText = 16,
		FakeBoldText = 32,
		LinearText = 64,
		SubpixelText = 128,
	}

	public partial class Paint : Java.Lang.Object
	{
		public Paint() : this((PaintFlags)0)
		{
		}

		public Paint(PaintFlags flags)
		{
			Flags = flags;
		}

		public PaintFlags Flags { get; set; }

		public bool AntiAlias
		{
			get { return (Flags & PaintFlags.AntiAlias) != 0; }
			set { Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		}

		/// <summary>A fresh SKPaint with this paint's settings, for the drawing stand-ins.</summary>
		internal SKPaint SKPaint => new SKPaint { IsAntialias = AntiAlias };
	}
}
