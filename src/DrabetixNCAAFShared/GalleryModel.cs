/*
 * Gallery response: its items and the next_cursor string, mapped from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace SelreBex.DrabetixNCAAFShared
{
	[Preserve(AllMembers = true)]
	public class GalleryModel
	{
		[JsonProperty ("gallery")]
		public List<RemoteGalleryItem> items;

		[JsonProperty ("next_cursor")]
		public string nextCursor;
	}
}
