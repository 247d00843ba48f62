using System;
using System.Collections.Generic;
using System.Drawing;

using Newtonsoft.Json;
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;
using System.Globalization;
using System.Runtime.Serialization;

using Serilog;

namespace SelreBex.ValdaLio.Content
{
  /// <summary>
  /// Deserialized from the league JSON; the hex colour string is converted to BackgroundColor once
  /// deserialization completes.
  /// </summary>
  [Preserve(AllMembers = true)]
  public class ConferenceModel : BaseModel
  {
    public string code;
    public List<TeamModel> teams;

    [JsonProperty("backgroundColor")]
    public string backgroundColorStr;

    [JsonIgnore]
    public Color BackgroundColor;

    public ConferenceModel ()
    {

    }

    /// <summary>
    /// Runs after Json.NET fills the fields, so backgroundColorStr and code are already set here.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedMethod (StreamingContext context)
    {
      if (string.IsNullOrEmpty (backgroundColorStr))
      {
        return;
      }

      try
      {
        // A leading "#" is stripped and the rest parsed as hex, so "#FF0000FF" becomes 0xFF0000FF.
        // A six-digit value carries no alpha, so it is made opaque.
        string hex = backgroundColorStr.Replace("#", string.Empty).Trim();
        BackgroundColor = Color.FromArgb (Int32.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber));
      }
      catch (Exception ex)
      {
        Log.ForContext ("TAG", "TeamModel").Error (ex, "Error parsing backgroundColorStr {0}, team code {1}", backgroundColorStr, code);
        // Unparseable colours fall back to blue instead of failing the whole league load.
        BackgroundColor = Color.Blue;
      }
    }
  }
}
