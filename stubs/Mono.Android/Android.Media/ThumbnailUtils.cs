// Stand-in for Android's Android.Media.ThumbnailUtils (Mono.Android): a video file's picture, from
// the first frame of its video track, for the files the MediaMuxer stand-in writes (raw YUV video).
using System;
using System.Threading.Tasks;
using Android.Graphics;
using SkiaSharp;

namespace Android.Media
{
	public static partial class ThumbnailUtils
	{
		/// <summary>The first frame at full size (FullScreenKind); null when the file has no video it can read.</summary>
		public static Task<Bitmap> CreateVideoThumbnailAsync(string filePath, Android.Provider.ThumbnailKind kind)
		{
			return Task.Run(() => CreateVideoThumbnail(filePath));
		}

		static Bitmap CreateVideoThumbnail(string filePath)
		{
			var extractor = new MediaExtractor();
			try {
				extractor.SetDataSource(filePath);
				for (int i = 0; i < extractor.TrackCount; i++) {
					var format = extractor.GetTrackFormat(i);
					if (format.GetString(MediaFormat.KeyMime) != MediaFormat.MimetypeVideoRaw)
						continue;
					int width = format.GetInteger(MediaFormat.KeyWidth);
					int height = format.GetInteger(MediaFormat.KeyHeight);
					bool semiPlanar = Mp4.IsSemiPlanar(format.GetInteger(MediaFormat.KeyColorFormat));
					extractor.SelectTrack(i);
					var sample = Java.Nio.ByteBuffer.AllocateDirect(width * height * 3 / 2);
					if (extractor.ReadSampleData(sample, 0) < width * height * 3 / 2)
						return null;
					var yuv = new byte[width * height * 3 / 2];
					sample.Get(yuv);
					return ToBitmap(yuv, width, height, semiPlanar);
				}
				return null;
			} catch (Java.IO.IOException) {
				return null;
			} finally {
				extractor.Release();
			}
		}

		/// <summary>YUV 4:2:0 (I420, or NV12 when semi-planar) to an opaque ARGB_8888 bitmap, BT.601.</summary>
		static Bitmap ToBitmap(byte[] yuv, int width, int height, bool semiPlanar)
		{
			var pixels = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
			var rgba = new byte[width * height * 4];
			int chroma = width * height, quarter = chroma / 4;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					int c = (y / 2) * (width / 2) + x / 2;
					int u = semiPlanar ? yuv[chroma + c * 2] : yuv[chroma + c];
					int v = semiPlanar ? yuv[chroma + c * 2 + 1] : yuv[chroma + quarter + c];
					int luma = (yuv[y * width + x] - 16) * 298;
					int at = (y * width + x) * 4;
					rgba[at] = Clamp((luma + 409 * (v - 128) + 128) >> 8);
					rgba[at + 1] = Clamp((luma - 100 * (u - 128) - 208 * (v - 128) + 128) >> 8);
					rgba[at + 2] = Clamp((luma + 516 * (u - 128) + 128) >> 8);
					rgba[at + 3] = 255;
				}
			}
			System.Runtime.InteropServices.Marshal.Copy(rgba, 0, pixels.GetPixels(), rgba.Length);
			return new Bitmap(pixels, Bitmap.Config.Argb8888) { HasAlpha = false };
		}

		static byte Clamp(int value)
		{
			return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
		}
	}
}
