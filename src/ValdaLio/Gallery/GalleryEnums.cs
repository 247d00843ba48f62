using System;
using System.ComponentModel;

namespace SelreBex.ValdaLio.Gallery
{
    /// <summary>
    /// Description values map each sort order to a text key; Newest uses the date key and Liked the
    /// likes key.
    /// </summary>
    public enum GallerySortOrder
    {
        [Description("date")]
        Newest,
        [Description("likes")]
        Liked
    };

    /// <summary>
    /// Photo and Picture are the names some callers use for Image.
    /// </summary>
    [Serializable]
    public enum GalleryMediaType
    {
        Image,
        Video,
        Photo = Image,
        Picture = Image
    };
}
