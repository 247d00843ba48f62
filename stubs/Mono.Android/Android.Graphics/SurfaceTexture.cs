// Stand-in for Android's Android.Graphics.SurfaceTexture and ImageFormat (Mono.Android): the
// offscreen target a camera previews into, and the sizes of the camera's pixel formats.
namespace Android.Graphics
{
	public enum ImageFormatType
	{
		Unknown = 0,
		Nv21 = 17,
	}

	public static partial class ImageFormat
	{
		/// <summary>Bits per pixel of the format, -1 for a format without a fixed size.</summary>
		public static int GetBitsPerPixel(ImageFormatType format)
		{
			return format == ImageFormatType.Nv21 ? 12 : -1;
		}
	}

	/// <summary>A texture a camera can preview into; nothing draws it here.</summary>
	public partial class SurfaceTexture : Java.Lang.Object
	{
		public SurfaceTexture(int texName)
		{
		}

		public void Release()
		{
		}
	}
}
