using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelreBex.ProductManagerXamarin
{
	/// <summary>
	/// Serialized as the EnumMember strings "free" and "purchase", not as numbers or member names.
	/// </summary>
	[JsonConverter (typeof (StringEnumConverter))]
	public enum ProductType
	{			
		[EnumMember (Value = "free")]
		Free,
		[EnumMember (Value = "purchase")]
		Purchasable,
		/// <summary>
		/// What the content manager checks for: a free product, downloadable without a purchase.
		/// </summary>
		Downloadable = Free,
	}
}
