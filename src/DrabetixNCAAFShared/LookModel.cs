/*
 * A look lists mask ids under variants; ManifestModelConverter resolves them into masks, which
 * JSON never fills.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class LookModel
    {
        [JsonProperty("_id")]
        public string id;
        [JsonProperty("variants")]
        public List<string> maskIds;

        [JsonIgnore]
        public List<MaskModel> masks;
    }
}
