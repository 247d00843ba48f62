// Stand-in for Android's Android.Graphics.BitmapFactory (Mono.Android): decodes with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class BitmapFactory : Java.Lang.Object
	{
		public partial class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
			public bool InScaled { get; set; } = true;
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName)
		{
			return DecodeFile(pathName, null);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			byte[] data;
			try
			{
				data = File.ReadAllBytes(pathName);
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
			return DecodeByteArray(data, 0, data.Length, opts);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		/// <summary>
		/// Null when the bytes are no picture, or when only the bounds were asked for (they are then
		/// in opts.OutWidth/OutHeight). InSampleSize shrinks by the largest power of two not above it.
		/// </summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			// An offset or length outside the array throws ArgumentOutOfRangeException here, not
			// Android's ArrayIndexOutOfBoundsException.
			using (var skData = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
			using (var codec = SKCodec.Create(skData))
			{
				if (codec == null)
				{
					if (opts != null)
					{
						opts.OutWidth = -1;
						opts.OutHeight = -1;
						opts.OutMimeType = null;
					}
					return null;
				}
				int sample = 1;
				if (opts != null)
				{
					while (sample * 2 <= opts.InSampleSize)
						sample *= 2;
				}
				int width = Math.Max(1, codec.Info.Width / sample);
				int height = Math.Max(1, codec.Info.Height / sample);
				if (opts != null)
				{
					opts.OutWidth = width;
					opts.OutHeight = height;
					opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
					if (opts.InJustDecodeBounds)
						return null;
				}
				var config = opts?.InPreferredConfig ?? Bitmap.Config.Argb8888;
				var decoded = new SKBitmap(new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
				var result = codec.GetPixels(decoded.Info, decoded.GetPixels());
				if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
				{
					decoded.Dispose();
					return null;
				}
				var info = new SKImageInfo(width, height, config.ColorType, config.AlphaType);
				SKBitmap pixels;
				if (sample == 1 && config.ColorType == SKColorType.Rgba8888)
				{
					pixels = decoded;
				}
				else
				{
					pixels = decoded.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
					decoded.Dispose();
				}
				return new Bitmap(pixels, config) { HasAlpha = codec.Info.AlphaType != SKAlphaType.Opaque && config.AlphaType != SKAlphaType.Opaque };
			}
		}
	}
}
