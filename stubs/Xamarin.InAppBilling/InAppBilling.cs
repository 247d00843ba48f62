// Stand-in for Xamarin.InAppBilling: the billing service connection, its handler, products and
// purchases. The store answers from TestStore, which starts empty: nothing is owned, every
// purchase is cancelled by the user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
	public static class ItemType
	{
		public const string Product = "inapp";
	}

	public enum InAppBillingErrorType
	{
		Unknown,
		BillingNotSupported,
		SubscriptionsNotSupported,
		ServiceUnavailable,
	}

	public class Product
	{
		public string ProductId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string Price { get; set; }
		public string Type { get; set; }
	}

	public class Purchase
	{
		public string OrderId { get; set; }
		public string PackageName { get; set; }
		public string ProductId { get; set; }
		public long PurchaseTime { get; set; }
		public int PurchaseState { get; set; }
		public string DeveloperPayload { get; set; }
		public string PurchaseToken { get; set; }
	}

	/// <summary>
	/// What the stand-in store holds. Empty and refusing unless a test sets it: no product is sold,
	/// nothing is owned, a purchase ends with the user cancelling.
	/// </summary>
	public static class TestStore
	{
		/// <summary>Products the store describes in answer to an inventory query.</summary>
		public static readonly List<Product> Products = new List<Product>();

		/// <summary>Owned items: sku, purchase JSON, signature.</summary>
		public static readonly List<Tuple<string, string, string>> OwnedItems = new List<Tuple<string, string, string>>();

		/// <summary>Whether Security.VerifyPurchase accepts a signature.</summary>
		public static bool SignaturesVerify;

		public static void Reset()
		{
			Products.Clear();
			OwnedItems.Clear();
			SignaturesVerify = false;
		}
	}

	/// <summary>The billing service's getPurchases call (API version 3).</summary>
	public class InAppBillingService
	{
		/// <summary>
		/// Answers RESPONSE_CODE 0 with the owned items of that type (none unless a test added
		/// some), in one page.
		/// </summary>
		public Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken)
		{
			var bundle = new Bundle();
			if (apiVersion < 3) {
				bundle.PutInt("RESPONSE_CODE", 3);
				return bundle;
			}
			var items = type == ItemType.Product ? TestStore.OwnedItems.ToList() : new List<Tuple<string, string, string>>();
			bundle.PutInt("RESPONSE_CODE", 0);
			bundle.PutStringArrayList("INAPP_PURCHASE_ITEM_LIST", items.Select(i => i.Item1).ToList());
			bundle.PutStringArrayList("INAPP_PURCHASE_DATA_LIST", items.Select(i => i.Item2).ToList());
			bundle.PutStringArrayList("INAPP_DATA_SIGNATURE_LIST", items.Select(i => i.Item3).ToList());
			return bundle;
		}
	}

	public delegate void OnConnectedDelegate();
	public delegate void OnDisconnectedDelegate();
	public delegate void OnInAppBillingErrorDelegate(InAppBillingErrorType error, string message);

	/// <summary>
	/// The connection to the billing service. Connect reports OnConnected on the main loop, as the
	/// service binding does.
	/// </summary>
	public class InAppBillingServiceConnection
	{
		readonly Activity _Activity;
		readonly string _PublicKey;

		public InAppBillingServiceConnection(Activity activity, string publicKey)
		{
			_Activity = activity;
			_PublicKey = publicKey;
		}

		public event OnConnectedDelegate OnConnected;
		public event OnDisconnectedDelegate OnDisconnected;
		public event OnInAppBillingErrorDelegate OnInAppBillingError;

		public bool Connected { get; private set; }
		public InAppBillingService Service { get; private set; }
		public InAppBillingHandler BillingHandler { get; private set; }

		public void Connect()
		{
			new Handler(Looper.MainLooper).Post(() => {
				Service = new InAppBillingService();
				BillingHandler = new InAppBillingHandler(_Activity, Service);
				Connected = true;
				OnConnected?.Invoke();
			});
		}

		public void Disconnect()
		{
			if (!Connected)
				return;
			Connected = false;
			Service = null;
			BillingHandler = null;
			OnDisconnected?.Invoke();
		}
	}

	public delegate void BuyProductErrorDelegate(int responseCode, string sku);
	public delegate void InAppBillingProcessingErrorDelegate(string message);
	public delegate void OnGetProductsErrorDelegate(int responseCode, Bundle ownedItems);
	public delegate void OnInvalidOwnedItemsBundleReturnedDelegate(Bundle ownedItems);
	public delegate void OnProductPurchasedDelegate(int response, Purchase purchase, string purchaseData, string purchaseSignature);
	public delegate void OnProductPurchaseErrorDelegate(int responseCode, string sku);
	public delegate void OnPurchaseFailedValidationDelegate(Purchase purchase, string purchaseData, string purchaseSignature);
	public delegate void OnUserCanceledDelegate();
	public delegate void QueryInventoryErrorDelegate(int responseCode, Bundle skuDetails);

	public class InAppBillingHandler
	{
		readonly Activity _Activity;
		readonly InAppBillingService _Service;

		public InAppBillingHandler(Activity activity, InAppBillingService service)
		{
			_Activity = activity;
			_Service = service;
		}

		public event BuyProductErrorDelegate BuyProductError;
		public event InAppBillingProcessingErrorDelegate InAppBillingProcesingError;
		public event OnGetProductsErrorDelegate OnGetProductsError;
		public event OnInvalidOwnedItemsBundleReturnedDelegate OnInvalidOwnedItemsBundleReturned;
		public event OnProductPurchasedDelegate OnProductPurchased;
		public event OnProductPurchaseErrorDelegate OnProductPurchasedError;
		public event OnPurchaseFailedValidationDelegate OnPurchaseFailedValidation;
		public event OnUserCanceledDelegate OnUserCanceled;
		public event QueryInventoryErrorDelegate QueryInventoryError;

		/// <summary>The store's description of each requested product it sells (none unless a test added some).</summary>
		public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
		{
			IList<Product> products = TestStore.Products.Where(p => skuList.Contains(p.ProductId)).ToList();
			return Task.FromResult(products);
		}

		/// <summary>The purchase screen; the user backs out of it, so the purchase is cancelled.</summary>
		public void BuyProduct(string sku, string itemType, string payload)
		{
			new Handler(Looper.MainLooper).Post(() => {
				OnUserCanceled?.Invoke();
			});
		}

		/// <summary>A purchase screen's result: anything but OK is the user cancelling.</summary>
		public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnUserCanceled?.Invoke();
		}
	}
}

namespace Xamarin.InAppBilling.Utilities
{
	public static class Security
	{
		/// <summary>
		/// Checks a purchase's signature against the app's public key: the stand-in store signs
		/// nothing, so no purchase verifies unless a test says so.
		/// </summary>
		public static bool VerifyPurchase(string publicKey, string signedData, string signature)
		{
			return TestStore.SignaturesVerify && !string.IsNullOrEmpty(signedData) && !string.IsNullOrEmpty(signature);
		}
	}
}
