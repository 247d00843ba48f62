// Stand-in for Android's Android.Graphics.Shader and BitmapShader (Mono.Android), with the Paint and
// Canvas members that draw with them (NetworkImageView's circle crop), over SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Shader : Java.Lang.Object
	{
		public enum TileMode
		{
			Clamp = 0,
			Repeat = 1,
			Mirror = 2,
		}

		internal SKShader SKShader { get; set; }

		internal static SKShaderTileMode ToSKTileMode(TileMode mode)
		{
			return mode == TileMode.Repeat ? SKShaderTileMode.Repeat : mode == TileMode.Mirror ? SKShaderTileMode.Mirror : SKShaderTileMode.Clamp;
		}
	}

	public partial class BitmapShader : Shader
	{
		public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
		{
			SKShader = SKShader.CreateBitmap(bitmap.SKBitmap, ToSKTileMode(tileX), ToSKTileMode(tileY));
		}
	}

	public partial class Paint
	{
		Shader _Shader;

		public Shader SetShader(Shader shader)
		{
			_Shader = shader;
			return shader;
		}

		internal SKPaint SKPaintWithShader
		{
			get {
				var paint = SKPaint;
				paint.Shader = _Shader?.SKShader;
				return paint;
			}
		}
	}

	public partial class Canvas
	{
		public void DrawCircle(float cx, float cy, float radius, Paint paint)
		{
			using (var skPaint = paint.SKPaintWithShader)
				SKCanvas.DrawCircle(cx, cy, radius, skPaint);
		}
	}

	public partial class Bitmap
	{
		/// <summary>
		/// After Recycle this throws, since the SKBitmap getter does; Android returns 0 with a
		/// warning.
		/// </summary>
		public int ByteCount => SKBitmap?.ByteCount ?? 0;
	}

	public partial class BitmapFactory
	{
		public partial class Options
		{
			/// <summary>
			/// Never read, so decoded bitmaps behave the same whether or not it is set.
			/// </summary>
			public bool InMutable { get; set; }
		}
	}
}
