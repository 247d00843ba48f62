/*
 * Holds the parsed league response: its conferences and the app-wide strings, read from the
 * "localizations" field.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using SelreBex.MiscUtilsXamarin;

using Serilog;

namespace SelreBex.ValdaLio.Content
{
  [Preserve(AllMembers = true)]
  public class LeagueModel
  {
    public string name;
    public string code;
    public string thumbnail;
    public List<ConferenceModel> conferences;

    [JsonProperty("localizations")]
    public AppStringsModel appStrings;

    public LeagueModel ()
    {
    }
  }
}
