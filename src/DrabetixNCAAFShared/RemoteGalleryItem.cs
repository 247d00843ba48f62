/*
 * A gallery entry from JSON: owner, theme, mask strings, counters and its media.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelreBex.DrabetixNCAAFShared
{
	[Preserve (AllMembers = true)]
	public class RemoteGalleryItem : BaseModel
	{
		public string userID;
		public string theme;
		public List<string> masks;
		public int flags;
		public int likes;

		public RemoteGalleryMediaModel media;
	}
}
