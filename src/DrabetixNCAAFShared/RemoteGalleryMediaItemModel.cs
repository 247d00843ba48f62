/*
 * A media entry's url plus its width and height metadata.
 */
using Newtonsoft.Json;
namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class RemoteGalleryMediaItemModel
    {
		public string url;
		public RemoteGalleryMediaMetadataModel metadata;
    }
}
