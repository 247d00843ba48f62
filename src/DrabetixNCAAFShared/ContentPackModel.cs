/*
 * Describes one downloadable content pack from the manifest, with its masks and looks, and serves
 * as an in-app product for the product manager.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class ContentPackModel : BaseModel, SelreBex.ProductManagerXamarin.IInAppProduct
    {
        /// <summary>
        /// Read from the JSON key packageType.
        /// </summary>
        [JsonProperty("packageType")]
        public ContentPackType type;

        public string source;
        public List<MaskModel> masks;
        public List<LookModel> looks;

        #region IInAppProduct
        public string productId { get; set; }
        public decimal price { get; set; }
        public string formattedPrice { get; set; }
        #endregion
        #region state
        public bool AllTechFilesReady
        {
            get {
                // True only when every mask has a path to an existing file; an empty mask list
                // gives true.
                return masks.TrueForAll((MaskModel mask) => { return !String.IsNullOrEmpty(mask.filePath) && System.IO.File.Exists(mask.filePath); });
            }
        }
        #endregion
    }
}
