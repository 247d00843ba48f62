/*
 * Models for gallery content: a page of remote items read from JSON with a cursor, the items and
 * their media in low and standard resolution, and a locally stored item that serializes itself
 * with a version number. LocalGalleryItem writes the version first and reads its properties back
 * only when the stored version matches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;
using Newtonsoft.Json;

namespace SelreBex.ValdaLio.Gallery
{
	[Preserve (AllMembers = true)]
	public class GalleryModel
	{
		[JsonProperty("gallery")]
		public List<RemoteGalleryItem> items;
		[JsonProperty("next_cursor")]
		public string nextCursor;
	}

	[Serializable]
	public class LocalGalleryItem : ISerializable
	{
		public LocalGalleryItem() {}

		protected LocalGalleryItem(SerializationInfo info, StreamingContext context)
		{
			// A stored version other than SerializationVersion leaves every property at its
			// default, such as null, false or DateTime.MinValue.
			var version = info.GetInt32("Version");

			if (version == SerializationVersion)
			{
				ID = info.GetString("ID");
				Team = info.GetString("Team");
				MediaType = (GalleryMediaType)info.GetValue("MediaType", typeof(GalleryMediaType));
				DateCreated = info.GetDateTime("DateCreated");
				Url = (Uri)info.GetValue("Url", typeof(Uri));
				MaskIds = (List<string>)info.GetValue ("MaskIds", typeof (List<string>));
				IsPublished = info.GetBoolean("IsPublished");
			}
		}

		public virtual void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			// Keys written here must match those read by the serialization constructor.
			info.AddValue("Version", SerializationVersion);

			info.AddValue("ID", ID);
			info.AddValue ("Team", Team);
			info.AddValue("MediaType", MediaType);
			info.AddValue ("DateCreated", DateCreated);
			info.AddValue ("Url", Url);
			info.AddValue ("MaskIds", MaskIds);
			info.AddValue ("IsPublished", IsPublished);
		}

		public string ID { get; set; }

		public string Team { get; set; }

		public GalleryMediaType MediaType { get; set; }

		public DateTime DateCreated { get; set; }

		public Uri Url { get; set; }

	    public List <string> MaskIds { get; set; }

        public bool IsPublished { get; set; }

		/// <summary>
		/// Raising this value makes items stored under the old number deserialize empty.
		/// </summary>
		protected static readonly int SerializationVersion = 1;
	}

    [Preserve (AllMembers = true)]
    public class RemoteGalleryItem : BaseModel
    {
        public string userID;
        public string team;
        public string geoLocation;
        public List <string> masks;

		/// <summary>
		/// The JSON key loc holds the location, whose coordinates are a list of numbers.
		/// </summary>
		[JsonProperty("loc")]
        public Location location;
        public int flags;
        public int likes;

        public RemoteGalleryMediaModel media;

        [Preserve (AllMembers = true)]
        public class Location
        {
            public List<double> coordinates;
        }


    }

    [Preserve (AllMembers = true)]
	public class RemoteGalleryMediaItemModel
	{
		public string url;
		public RemoteGalleryMediaMetadataModel metadata; 
	}

    [Preserve (AllMembers = true)]
	public class RemoteGalleryMediaMetadataModel
	{
		public int width;
		public int height;
	}

    [Preserve (AllMembers = true)]
	public class RemoteGalleryMediaModel : BaseModel
	{
		/// <summary>
		/// JSON keys low_res, standard_res, share and media_type map to the fields below.
		/// </summary>
		[JsonProperty("low_res")]
		public RemoteGalleryMediaItemModel lowRes;

		[JsonProperty("standard_res")]
		public RemoteGalleryMediaItemModel standardRes;

		[JsonProperty("share")]
		public string shareUrl;

		[JsonProperty("media_type")]
		public GalleryMediaType mediaType;
	}
}
