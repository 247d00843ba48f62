/*
 * Holds one conference from the teams feed: its code, its teams, and a background color. Json.NET
 * fills the color as a string, and the post-deserialization hook turns it into a Color.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class ConferenceModel : BaseModel
    {
        public string code;
        public List<TeamModel> teams;

        [JsonProperty("backgroundColor")]
        public string backgroundColorStr;
        [JsonIgnore]
        public System.Drawing.Color BackgroundColor;
            

		[System.Runtime.Serialization.OnDeserialized()]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			if (string.IsNullOrEmpty(backgroundColorStr))
				return;

			try{
				// Same parse as for teams, so "#RRGGBB" is made opaque.
				string hex = backgroundColorStr.Replace("#", string.Empty).Trim();
				// Int32 accepts eight hex digits, so an FF alpha wraps to a negative int, which
				// FromArgb still reads as opaque. Unparsable text logs the error and falls back to
				// blue.
				BackgroundColor = System.Drawing.Color.FromArgb(System.Int32.Parse(hex.Length == 6 ? "FF" + hex : hex, System.Globalization.NumberStyles.AllowHexSpecifier));
			}catch(System.Exception e){
				Serilog.Log.ForContext("TAG", "TeamModel").Error(e, "Error parsing backgroundColorStr {0}, team code {1}", backgroundColorStr, code);
				BackgroundColor = System.Drawing.Color.Blue;
			}
        }
    }
}
