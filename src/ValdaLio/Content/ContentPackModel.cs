/*
 * Describes a pack of masks and looks, read from manifest JSON. As an in-app product, its
 * "packageType" decides whether it must be bought first or can simply be downloaded.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;

using Serilog;

namespace SelreBex.ValdaLio.Content
{
  [Preserve(AllMembers = true)]
  public class ContentPackModel : BaseModel, IInAppProduct
  {
    public ContentPackModel ()
    {

    }

    public List<MaskModel> masks
    {
      get;
      set;
    }

    public List<LookModel> looks
    {
      get;
      set;
    }

    public string productId
    {
      get; set;
    }

    public decimal price
    {
      get; set;
    }

    public string formattedPrice
    {
      get; set;
    }

    [JsonProperty("packageType")]
    public ProductType productType
    {
      get; set;
    }
  }
}
