/*
 * Serializes pack kinds through Json.NET as the strings "free" and "purchase" rather than as
 * numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace SelreBex.DrabetixNCAAFShared
{
   [JsonConverter(typeof(StringEnumConverter))]
    public enum ContentPackType
    {
        [EnumMember(Value = "free")]
        Free,
        [EnumMember(Value = "purchase")]
        Purchasable
    }
}
