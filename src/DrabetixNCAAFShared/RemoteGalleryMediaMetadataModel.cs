/*
 * Width and height read from a media item's metadata JSON.
 */
using Newtonsoft.Json;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class RemoteGalleryMediaMetadataModel
    {
		public int width;
		public int height;
    }
}
