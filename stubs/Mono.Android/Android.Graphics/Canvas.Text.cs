// Stand-in for Android's Android.Graphics.Canvas.DrawText (Mono.Android): draws text with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Canvas
	{
		/// <summary>Draws text with its baseline at y; x is its left, centre or right as the paint's TextAlign says.</summary>
		public void DrawText(string text, float x, float y, Paint paint)
		{
			var align = paint.TextAlign == Paint.Align.Center ? SKTextAlign.Center
				: paint.TextAlign == Paint.Align.Right ? SKTextAlign.Right : SKTextAlign.Left;
			using (var font = paint.SKFont)
			using (var skPaint = paint.SKPaint)
			{
				skPaint.Color = new SKColor(unchecked((uint)(int)paint.Color));
				SKCanvas.DrawText(text, x, y, align, font, skPaint);
			}
			SKCanvas.Flush();
		}
	}
}
