/*
 * One team from the teams feed. Its color is parsed from a hex string after deserialization, and
 * ContentManager sets its weak back-reference to its conference.
 */
using System;
using Newtonsoft.Json;

namespace SelreBex.DrabetixNCAAFShared
{
	[Preserve(AllMembers = true)]
	public class TeamModel : BaseModel
	{
		public string code;

		public string city;
		public string state;
		public string school;

		/// <summary>
		/// When these keys are missing from the JSON, a team counts as real and unavailable.
		/// ContentManager splits Teams from OtherTeams on isReal.
		/// </summary>
		public bool available = false;
		public bool isReal = true;

		[JsonProperty ("backgroundColor")]
		public string backgroundColorStr;
		[JsonIgnore]
		public System.Drawing.Color BackgroundColor;

		/// <summary>
		/// The reference is weak, so conference returns null before it is set or once the
		/// conference object has been collected.
		/// </summary>
		[JsonIgnore]
		private readonly WeakReference<ConferenceModel> weakConference = new WeakReference<ConferenceModel>(null);
		[JsonIgnore]
		public ConferenceModel conference {
			get{
				ConferenceModel c;
				weakConference.TryGetTarget (out c);
				return c;
			}
			set{ weakConference.SetTarget (value); 		}
		}


		[System.Runtime.Serialization.OnDeserialized()]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			if (string.IsNullOrEmpty(backgroundColorStr))
				return;

			try{
				// "#RRGGBB" carries no alpha, so it is made opaque, e.g. "#FF0000" becomes
				// 0xFFFF0000; an "#AARRGGBB" value sets alpha as well.
				string hex = backgroundColorStr.Replace("#", string.Empty).Trim();
				// Other lengths parse as given, e.g. "FFF" gives 0x00000FFF, with alpha 0.
				// Unparsable text logs the error and falls back to blue.
				BackgroundColor = System.Drawing.Color.FromArgb(System.Int32.Parse(hex.Length == 6 ? "FF" + hex : hex, System.Globalization.NumberStyles.AllowHexSpecifier));
			}catch(System.Exception e){
				Serilog.Log.ForContext("TAG", "TeamModel").Error(e, "Error parsing backgroundColorStr {0}, team code {1}", backgroundColorStr, code);
				BackgroundColor = System.Drawing.Color.Blue;
			}
        }


    }
}
