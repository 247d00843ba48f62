// Stand-in for Android's Android.Graphics.Canvas (Mono.Android): draws into a Bitmap with SkiaSharp.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Canvas : Java.Lang.Object
	{
		SKCanvas _Canvas;

		public Canvas(Bitmap bitmap)
		{
			// Any bitmap is accepted; Android throws IllegalStateException when the bitmap is
			// immutable.
			_Canvas = new SKCanvas(bitmap.SKBitmap);
		}

		/// <summary>The drawing surface, for other drawing stand-ins.</summary>
		internal SKCanvas SKCanvas => _Canvas;

		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
		{
			_Canvas.Save();
			if (matrix != null)
				_Canvas.Concat(matrix.SKMatrix);
			DrawBitmap(bitmap, 0, 0, paint);
			_Canvas.Restore();
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			using (var image = SKImage.FromBitmap(bitmap.SKBitmap))
			using (var skPaint = paint?.SKPaint)
			{
				var sampling = paint != null && (paint.Flags & PaintFlags.FilterBitmap) != 0
					? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None)
					: new SKSamplingOptions(SKFilterMode.Nearest);
				_Canvas.DrawImage(image, left, top, sampling, skPaint);
			}
			_Canvas.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_Canvas?.Dispose();
			_Canvas = null;
			base.Dispose(disposing);
		}
	}

	// Stand-in for Android's Android.Graphics.Matrix (Mono.Android): a 3x3 transform.
	public partial class Matrix : Java.Lang.Object
	{
		internal SKMatrix SKMatrix { get; private set; } = SKMatrix.Identity;

		public void SetTranslate(float dx, float dy)
		{
			SKMatrix = SKMatrix.CreateTranslation(dx, dy);
		}
	}
}
