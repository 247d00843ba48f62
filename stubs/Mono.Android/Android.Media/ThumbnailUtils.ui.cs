// Stand-in for Android's Android.Media.ThumbnailUtils and Android.Provider.ThumbnailKind (Mono.Android): this phone
// has no video decoder, so a video gives no thumbnail (null, as Android answers for a file it cannot decode).
using System.Threading.Tasks;
using Android.Graphics;
using Android.Provider;

namespace Android.Provider
{
	public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }
}

namespace Android.Media
{
	public partial class ThumbnailUtils : Java.Lang.Object
	{
		public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind) { return null; }

		public static Task<Bitmap> CreateVideoThumbnailAsync(string filePath, ThumbnailKind kind)
		{
			return Task.Run(() => CreateVideoThumbnail(filePath, kind));
		}
	}
}
