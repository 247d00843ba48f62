/*
 * Fields shared by server models, bound from JSON by Newtonsoft.Json.
 */
using System;
using SelreBex.MiscUtilsXamarin;
using Newtonsoft.Json;

namespace SelreBex.SyveTo
{
    [Preserve (AllMembers = true)]
    public class BaseModel 
    {
        /// <summary>
        /// The JSON keys _id and thumbnail map to id and thumbnailUrl; the others use the property
        /// names.
        /// </summary>
        [JsonProperty("_id")]
        public string id {get;set;}
        public string name { get; set; }
        public string description { get; set; }
        public int order { get; set; }
        public DateTime dateModified { get; set; }
        [JsonProperty("thumbnail")]
        public string thumbnailUrl {get;set;}
    }

}
