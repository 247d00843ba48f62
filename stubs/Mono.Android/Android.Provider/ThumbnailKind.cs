// Stand-in for Android's Android.Provider.ThumbnailKind (MediaStore thumbnail sizes, Mono.Android).
namespace Android.Provider
{
	public enum ThumbnailKind
	{
		FullScreenKind = 2,
	}
}
