/*
 * Records where a share began: the gallery or share screen, and which channel.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public enum SharedFrom
	{
		GalleryNativeShare,
		GalleryPublicShare,
		ShareNativeShare,
		SharePublicShare,
		ShareMessengerShare
	}
}
