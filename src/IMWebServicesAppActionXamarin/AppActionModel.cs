/*
 * JSON shape of an app action; the _id key maps to identifier, and a maxDisplay of 0 means
 * ShouldRunAppAction allows unlimited displays.
 */
using Newtonsoft.Json;

using SelreBex.MiscUtilsXamarin;

namespace SelreBex.IMWebServicesAppActionXamarin
{
    [Preserve(AllMembers=true)]
    public class AppActionModel
    {
        [JsonProperty("_id")]
        public string identifier;

        public string text;
        public bool allowCancel;
        public string okAction;
        public int maxDisplay;
        public AppActionVerb verb;
    }
}
