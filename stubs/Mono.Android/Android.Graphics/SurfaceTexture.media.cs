// Stand-in for Android's Android.Graphics.SurfaceTexture and ImageFormat (Mono.Android): the
// offscreen target a camera previews into, and the sizes of the camera's pixel formats.
namespace Android.Graphics
{
	public enum ImageFormatType
	{
		Unknown = 0,
		Rgb565 = 4,
		Nv16 = 16,
		Nv21 = 17,
		Yuy2 = 20,
		Jpeg = 256,
		Yuv420888 = 35,
		Yv12 = 842094169,
	}

	public static partial class ImageFormat
	{
		/// <summary>Bits per pixel of the format, -1 when it has no fixed size (JPEG).</summary>
		public static int GetBitsPerPixel(ImageFormatType format)
		{
			switch (format) {
			case ImageFormatType.Rgb565:
			case ImageFormatType.Nv16:
			case ImageFormatType.Yuy2:
				return 16;
			case ImageFormatType.Nv21:
			case ImageFormatType.Yv12:
			case ImageFormatType.Yuv420888:
				return 12;
			default:
				return -1;
			}
		}
	}

	/// <summary>A texture a camera can preview into; nothing draws it here.</summary>
	public partial class SurfaceTexture : Java.Lang.Object
	{
		public SurfaceTexture(int texName)
		{
			TextureName = texName;
		}

		public int TextureName { get; private set; }

		public bool IsReleased { get; private set; }

		public void Release()
		{
			IsReleased = true;
		}
	}
}
