/*
 * Turns a gallery theme into its localized title, with one string for each of the three known
 * themes.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	using System;
	using SelreBex.MiscUtilsXamarin;

	public static class GalleryTypeExtensions
	{
		public static string Value(this GalleryViewManager.GalleryTheme galleryType)
		{
			switch (galleryType)
			{
				case GalleryViewManager.GalleryTheme.LocalGallery:
					return MiscUtils.Localized("MY GALLERY", "sidebar_my_gallery");
				case GalleryViewManager.GalleryTheme.FanGallery:
					return MiscUtils.Localized("FAN GALLERY", "public_gallery_fan_gallery");
				case GalleryViewManager.GalleryTheme.HallOfFame:
					return MiscUtils.Localized("HALL OF FAME", "public_gallery_hall_of_fame");
				default:
					// Any other enum value, such as one cast from an unlisted integer, throws
					// instead of returning a title.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
