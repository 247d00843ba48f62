// Stand-in for Android's Android.Graphics.Bitmap (Mono.Android), over a SkiaSharp SKBitmap.
// Handle points at a small native block {int32 width, height, stride, format; void* pixels} that the
// native FacePaintSDK stand-in writes through (ImageUtils.facePaintImageBuffer2BitmapNative).
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
		// Android's bitmap formats, as the native side knows them.
		const int FormatRgba8888 = 1;
		const int FormatRgb565 = 4;

		SKBitmap _Pixels;
		IntPtr _Info;
		Config _Config;

		internal Bitmap(SKBitmap pixels, Config config)
		{
			_Pixels = pixels;
			_Config = config;
			_Info = Marshal.AllocHGlobal(16 + IntPtr.Size);
			WriteInfo();
		}

		~Bitmap()
		{
			Dispose(false);
		}

		/// <summary>The pixels, for the drawing stand-ins (Canvas, views, the device's screen).</summary>
		internal SKBitmap SKBitmap
		{
			get
			{
				if (_Pixels == null)
					throw new InvalidOperationException("Can't use a recycled bitmap");
				return _Pixels;
			}
		}

		public override IntPtr Handle => _Info;

		/// <summary>
		/// After Recycle these give 0; Android still returns the bitmap's size and only logs a
		/// warning.
		/// </summary>
		public int Width => _Pixels?.Width ?? 0;
		public int Height => _Pixels?.Height ?? 0;
		public bool HasAlpha { get; set; } = true;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			var pixels = new SKBitmap(new SKImageInfo(width, height, config.ColorType, config.AlphaType));
			pixels.Erase(SKColors.Transparent);
			return new Bitmap(pixels, config) { HasAlpha = config.AlphaType != SKAlphaType.Opaque };
		}

		public static Bitmap CreateBitmap(Bitmap source)
		{
			return source.Copy(source._Config, false);
		}

		public static Bitmap CreateScaledBitmap(Bitmap source, int dstWidth, int dstHeight, bool filter)
		{
			var info = new SKImageInfo(dstWidth, dstHeight, source._Config.ColorType, source._Config.AlphaType);
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
			var scaled = source.SKBitmap.Resize(info, sampling);
			return new Bitmap(scaled, source._Config) { HasAlpha = source.HasAlpha };
		}

		/// <summary>
		/// The isMutable argument is ignored, so the copy behaves the same either way.
		/// </summary>
		public Bitmap Copy(Config config, bool isMutable)
		{
			var copy = new SKBitmap(new SKImageInfo(Width, Height, config.ColorType, config.AlphaType));
			if (!SKBitmap.CopyTo(copy, config.ColorType))
			{
				using (var canvas = new SKCanvas(copy))
				{
					canvas.Clear(SKColors.Transparent);
					canvas.DrawBitmap(SKBitmap, 0, 0);
				}
			}
			return new Bitmap(copy, config) { HasAlpha = HasAlpha };
		}

		/// <summary>Writes the picture to the stream as JPEG or PNG; true if it was written.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// A quality outside 0 to 100 is clamped here; Android throws IllegalArgumentException
			// instead.
			using (var image = SKImage.FromBitmap(SKBitmap))
			using (var data = image.Encode(format.Format, Math.Max(0, Math.Min(100, quality))))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				stream.Flush();
				return true;
			}
		}

		public void Recycle()
		{
			_Pixels?.Dispose();
			_Pixels = null;
			WriteInfo();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_Pixels?.Dispose();
			_Pixels = null;
			if (_Info != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_Info);
				_Info = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}

		void WriteInfo()
		{
			if (_Info == IntPtr.Zero)
				return;
			Marshal.WriteInt32(_Info, 0, Width);
			Marshal.WriteInt32(_Info, 4, Height);
			Marshal.WriteInt32(_Info, 8, _Pixels?.RowBytes ?? 0);
			Marshal.WriteInt32(_Info, 12, _Config.ColorType == SKColorType.Rgb565 ? FormatRgb565 : FormatRgba8888);
			Marshal.WriteIntPtr(_Info, 16, _Pixels?.GetPixels() ?? IntPtr.Zero);
		}

		public sealed partial class Config : Java.Lang.Object
		{
			public static readonly Config Argb8888 = new Config("ARGB_8888", SKColorType.Rgba8888, SKAlphaType.Premul);
			public static readonly Config Rgb565 = new Config("RGB_565", SKColorType.Rgb565, SKAlphaType.Opaque);

			readonly string _Name;
			internal SKColorType ColorType { get; }
			internal SKAlphaType AlphaType { get; }

			Config(string name, SKColorType colorType, SKAlphaType alphaType)
			{
				_Name = name;
				ColorType = colorType;
				AlphaType = alphaType;
			}

			public override string ToString() => _Name;
		}

		public sealed partial class CompressFormat : Java.Lang.Object
		{
			public static readonly CompressFormat Jpeg = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
			public static readonly CompressFormat Png = new CompressFormat("PNG", SKEncodedImageFormat.Png);

			readonly string _Name;
			internal SKEncodedImageFormat Format { get; }

			CompressFormat(string name, SKEncodedImageFormat format)
			{
				_Name = name;
				Format = format;
			}

			public override string ToString() => _Name;
		}
	}
}
