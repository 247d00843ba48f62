/*
 * Media attached to a gallery item: low and standard resolution entries, a share url, and a media
 * type derived after deserialization.
 */
using Newtonsoft.Json;
namespace SelreBex.DrabetixNCAAFShared
{
	[Preserve (AllMembers = true)]
	public class RemoteGalleryMediaModel : BaseModel
	{
		[JsonProperty ("low_res")]
		public RemoteGalleryMediaItemModel lowRes;

		[JsonProperty ("standard_res")]
		public RemoteGalleryMediaItemModel standardRes;

		[JsonProperty ("share")]
		public string shareUrl;

		[JsonProperty ("media_type")]
		protected string mediaTypeStr;

		public GalleryMediaType mediaType;

		[System.Runtime.Serialization.OnDeserialized()]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			// Only the exact string "image" gives Image; any other value, including a missing one,
			// gives Video.
			mediaType = (mediaTypeStr == "image") ? GalleryMediaType.Image : GalleryMediaType.Video;

		}
	}
}
