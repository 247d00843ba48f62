namespace SelreBex.ProductManagerXamarin
{
	/// <summary>
	/// A product the store can sell: a content pack or a single mask. QueryInventory fills in the
	/// store's name, description and formatted price.
	/// </summary>
	public interface IInAppProduct
	{
		string productId { get; }
		string name { get; set; }
		string description { get; set; }
		string formattedPrice { get; set; }
	}
}
