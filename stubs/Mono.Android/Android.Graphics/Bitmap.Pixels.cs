// Stand-in for Android's Android.Graphics.Bitmap (Mono.Android): copying the pixels into a buffer.
using System;
using System.Runtime.InteropServices;

namespace Android.Graphics
{
	public partial class Bitmap
	{
		/// <summary>
		/// Copies the pixels, row after row, into the buffer from its position on, and moves the
		/// position past them. ARGB_8888 pixels come out as R, G, B, A bytes, alpha premultiplied.
		/// </summary>
		public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
		{
			var pixels = SKBitmap;
			int count = pixels.RowBytes * pixels.Height;
			var buffer = dst as Java.Nio.ByteBuffer;
			if (buffer == null)
				throw new Java.Lang.RuntimeException("unsupported Buffer subclass");
			if (buffer.Remaining() < count)
				throw new Java.Lang.RuntimeException("Buffer not large enough for pixels");
			var bytes = new byte[count];
			Marshal.Copy(pixels.GetPixels(), bytes, 0, count);
			buffer.Put(bytes);
		}
	}
}
