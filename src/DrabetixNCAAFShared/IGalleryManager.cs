/*
 * Describes a locally stored gallery item and lets it round-trip through .NET's ISerializable
 * mechanism. GetObjectData writes a version number followed by each property under a fixed string
 * key. The protected constructor reads the same keys back. Properties are restored only when the
 * stored version matches; otherwise the object keeps its default values.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using System.Runtime.Serialization;

using System.Text;

namespace SelreBex.DrabetixNCAAFShared
{
    [Serializable]
    public class LocalGalleryItem : ISerializable
    {
        public LocalGalleryItem ()
        {
        }

        /// <summary>
        /// The reading constructor restores properties only when the stored version equals this
        /// value, so a change to the written fields needs a matching change here.
        /// </summary>
        protected static readonly int SerializationVersion = 1;
        protected LocalGalleryItem(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32 ("Version");
            // A mismatched version does not throw. Every property stays at its default: null,
            // false, zero, or DateTime.MinValue.
            if (version == SerializationVersion) {
                ID = info.GetString ("ID");
                Team = info.GetString ("Team");
                MediaType = (GalleryMediaType)info.GetValue ("MediaType", typeof(GalleryMediaType));
                DateCreated = info.GetDateTime ("DateCreated");
                Url = (Uri)info.GetValue ("Url", typeof(Uri));
                MaskIds = (List<string>)info.GetValue ("MaskIds", typeof(List<string>));
                IsPublished = info.GetBoolean ("IsPublished");
            }
        }

        /// <summary>
        /// Keys written here must match those read by the protected constructor. A value added here
        /// but not read there is lost on load.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue ("Version", SerializationVersion);
            info.AddValue ("ID", ID);
            info.AddValue ("Team", Team);
            info.AddValue ("MediaType", MediaType);
            info.AddValue ("DateCreated", DateCreated);
            info.AddValue ("Url", Url);
            info.AddValue ("MaskIds", MaskIds);
            info.AddValue ("IsPublished", IsPublished);
        }

        public string ID {
            get;
            set;
        }
        public string Team {
            get;
            set;
        }
        public GalleryMediaType MediaType {
            get;
            set;
        }
        public DateTime DateCreated {
            get;
            set;
        }
        public Uri Url {
            get;
            set;
        }
        public List<string> MaskIds {
            get;
            set;
        }
        public bool IsPublished {
            get;
            set;
        }
    }
}
