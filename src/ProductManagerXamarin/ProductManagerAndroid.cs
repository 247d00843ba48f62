/*
 * Implements Android in-app billing. It keeps a stack of billing service connections, one per
 * activity, and uses the newest one to read product details, start purchases and list owned items.
 * Each new purchase, whether just bought or found among owned items, is sent with its signature to
 * a validation server. Its product id joins the purchased list only if the server accepts it. That
 * list is kept in an encrypted Akavache SQLite cache and reloaded by the constructor.
 * QueryInventory must run with the product ids before purchase events fire, because those events
 * look products up in the map it builds.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;
using Exception = System.Exception;
using Path = System.IO.Path;

namespace SelreBex.ProductManagerXamarin
{
	public class ProductManagerAndroid : IProductManager
	{
		public ProductManagerAndroid (string appPublicKey, string encryptionKey, string validationEndpoint, string accessKeyId, string sharedSecret, bool doLog = true) : base (doLog)
		{
			_PublicKey = appPublicKey;
			_SharedSecret = sharedSecret;
			_ValidationEndpoint = validationEndpoint;
			_AccessKeyId = accessKeyId;
			_ServiceConnections = new Dictionary<Activity, InAppBillingServiceConnection>();
			_ServiceConnectionStack = new LinkedList<InAppBillingServiceConnection>();

			// The cache lives in an "Atom" subfolder of the app cache directory. It is encrypted
			// by the nested EncryptionProvider, which ties the key to this device.
			var cachePath = FileSystemUtils.GetCacheDir();
			var appPath = Path.Combine (cachePath, "Atom");
			// Wait blocks the constructor until the stored list is read. Any error, such as the
			// key never having been written, turns into an empty list, so a first run starts with
			// no purchases.
			_PersistentDb = new Akavache.Sqlite3.SQLiteEncryptedBlobCache (appPath, new EncryptionProvider (encryptionKey), Akavache.BlobCache.TaskpoolScheduler);

			// (purchasedProducts) get the validated products from Akavache
			_PurchasedProducts = _PersistentDb.GetObject<List<string>>(VALIDATED_PRODUCTS_KEY).Catch(Observable.Return(new List<string>()))
				.Wait();
		}

		#region Initialization and destruction

		/// <summary>
		/// Maps each activity to its connection so that PopConnection can find it when that
		/// activity is destroyed or disconnects.
		/// </summary>
		Dictionary<Activity, InAppBillingServiceConnection> _ServiceConnections;
		/// <summary>
		/// Holds connections in push order. The last one is the current connection, so when the
		/// newest activity's connection is removed, the previous one takes over. Both collections
		/// are guarded by locking _ServiceConnections.
		/// </summary>
		LinkedList<InAppBillingServiceConnection> _ServiceConnectionStack;

		private readonly string _ValidationEndpoint;
		private readonly string _AccessKeyId;
		private readonly string _PublicKey;
		private readonly string _SharedSecret;
		private readonly Akavache.IBlobCache _PersistentDb;
		private IList<Product> _Products;
		/// <summary>
		/// Product ids that passed server validation. ProductIsPurchased reads this list, and
		/// PersistPurchase writes it to the cache.
		/// </summary>
		private List<string> _PurchasedProducts;
		/// <summary>
		/// Remembered by PurchaseProduct because OnUserCanceled receives no product id, and
		/// BuyProductError reports failure for this id rather than for its sku argument.
		/// </summary>
		private string _PurchasingProduct;

		private InAppBillingServiceConnection CurrentConnection
		{
			get
			{
				// Monitor locks are reentrant, so callers that already hold this lock can read the
				// property.
				lock (_ServiceConnections)
				{
					return _ServiceConnectionStack.Count > 0 ? _ServiceConnectionStack.Last.Value : null;
				}
			}
		}

		public bool Initialized
		{
			get
			{
				lock (_ServiceConnections)
				{
					if (CurrentConnection != null)
					{
						// Both parts are needed. A connection is pushed right after Connect is
						// called, before it has finished connecting, so it can be current while
						// still unusable.
						return CurrentConnection.Connected && CurrentConnection.Service != null;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Creates and starts a connection for the activity and makes it current. The connection is
		/// pushed at once, but billing handlers are attached only when OnConnected fires.
		/// </summary>
		public void InitializeInAppBillingServiceConnection (Activity activity)
		{
			LogInfo (IProductManager.TAG, "InitializeInAppBillingServiceConnection");
			var serviceConnection = new InAppBillingServiceConnection (activity, _PublicKey);
			serviceConnection.OnConnected += () =>
			{
				// Handler events are wired only once a connected handler exists. Owned products
				// are then refreshed, and listeners are told the inventory may have changed.
				if ((serviceConnection != null) && serviceConnection.Connected && (serviceConnection.BillingHandler != null))
				{
					serviceConnection.BillingHandler.BuyProductError += BuyProductError;
					serviceConnection.BillingHandler.InAppBillingProcesingError += InAppBillingProcesingError;
					serviceConnection.BillingHandler.OnGetProductsError += OnGetProductsError;
					serviceConnection.BillingHandler.OnInvalidOwnedItemsBundleReturned += OnInvalidOwnedItemsBundleReturned;
					serviceConnection.BillingHandler.OnProductPurchased += OnProductPurchased;
					serviceConnection.BillingHandler.OnProductPurchasedError += OnProductPurchasedError;
					serviceConnection.BillingHandler.OnPurchaseFailedValidation += OnPurchaseFailedValidation;
					serviceConnection.BillingHandler.OnUserCanceled += OnUserCanceled;
					serviceConnection.BillingHandler.QueryInventoryError += QueryInventoryError;
					RefreshOwnedProducts();
					if (ProductManagerInventoryUpdated != null)
					{
						ProductManagerInventoryUpdated();
					}
				}
			};

			// A dropped service removes this activity's connection just as
			// DestroyInAppBillingServiceConnection does.
			serviceConnection.OnDisconnected += () =>
			{
				OnDisconnected (activity);
			};
			serviceConnection.OnInAppBillingError += OnInAppBillingError;
			serviceConnection.Connect ();

			PushConnection (activity, serviceConnection);
		}

		void PushConnection (Activity activity, InAppBillingServiceConnection connection)
		{
			lock (_ServiceConnections)
			{
				_ServiceConnections [activity] = connection;
				_ServiceConnectionStack.AddLast (connection);
			}
		}

		/// <summary>
		/// Removes the activity's connection from both collections and disconnects it if it is
		/// still connected. A null or unknown activity does nothing.
		/// </summary>
		void PopConnection(Activity activity)
		{
			lock (_ServiceConnections)
			{
				if (activity != null)
				{
					InAppBillingServiceConnection connection = null;
					if (_ServiceConnections.TryGetValue(activity, out connection))
					{
						_ServiceConnections.Remove(activity);
						_ServiceConnectionStack.Remove(connection);
						if (connection.Connected)
						{
							connection.Disconnect();
						}
					}
				}
			}
		}

		public void DestroyInAppBillingServiceConnection (Activity activity)
		{
			PopConnection (activity);
		}

		/// <summary>
		/// Asks the store for details of the given products and copies the title, description and
		/// formatted price onto the caller's IInAppProduct objects. The id map is replaced even
		/// when no connection is ready. A duplicate productId makes Dictionary.Add throw.
		/// </summary>
		public override async void QueryInventory (List<IInAppProduct> products)
		{
			if ((products == null) || (products.Count == 0))
			{
				return;
			}
			var productIds = new List<string> ();
			var productByProductId = new Dictionary<string, IInAppProduct> ();
			foreach (var product in products)
			{
				productIds.Add(product.productId);
				productByProductId.Add(product.productId, product);
			}
			_ContentPackByProductId = productByProductId;
			if (CurrentConnection != null)
			{
				if (CurrentConnection.Connected && (CurrentConnection.BillingHandler != null))
				{
					_Products = await CurrentConnection.BillingHandler.QueryInventoryAsync(productIds, ItemType.Product);
					if (_Products != null)
					{
						foreach (var product in _Products)
						{
							// The store returns only ids that were requested, so each one is in
							// the map just built.
							var inAppProduct = _ContentPackByProductId [product.ProductId];
							inAppProduct.description = product.Description;
							inAppProduct.formattedPrice = product.Price;
							inAppProduct.name = product.Title;
						}
					}
				}
			}
		}

		/// <summary>
		/// Hands the activity result to the current connection's billing handler so it can finish
		/// the buy flow. The handler is used without a null check.
		/// </summary>
		public void HandleActivityResult (int requestCode, Result resultCode, Intent data)
		{
			lock (_ServiceConnections)
			{
				if (CurrentConnection != null)
				{
					CurrentConnection.BillingHandler.HandleActivityResult (requestCode, resultCode, data);
				}
			}
		}

		public override void RequeryInventory ()
		{
		}

		/// <summary>
		/// Answers from the local validated list only, with no store or server call.
		/// </summary>
		public override bool ProductIsPurchased (string productId)
		{
			return _PurchasedProducts.Contains (productId);
		}

		/// <summary>
		/// The product must already be in the map from QueryInventory, or the started event's
		/// lookup throws. The buy request is made only if the current connection is connected and
		/// has a handler.
		/// </summary>
		public override void PurchaseProduct (string productId)
		{
			_PurchasingProduct = productId;
			if (ProductManagerProductPurchaseStarted != null)
			{
				ProductManagerProductPurchaseStarted(_ContentPackByProductId[productId]);
			}
			lock (_ServiceConnections)
			{
				if (CurrentConnection != null)
				{
					if (CurrentConnection.Connected && (CurrentConnection.BillingHandler != null))
					{
						CurrentConnection.BillingHandler.BuyProduct(productId, ItemType.Product, string.Empty);
					}
				}
			}
		}

		public override void RestorePreviousPurchases ()
		{
		}

		/// <summary>
		/// Clears the validated list in memory and writes the empty list to the cache.
		/// </summary>
		public override void PurgePurchases()
		{
			_PurchasedProducts = new List<string>();
			PersistPurchase();
		}

		#endregion // Initialization and destruction

		#region In-app purchases

		/// <summary>
		/// Stores the whole list under VALIDATED_PRODUCTS_KEY, the same key the constructor reads.
		/// </summary>
		private void PersistPurchase()
		{
			_PersistentDb.InsertObject(VALIDATED_PRODUCTS_KEY, _PurchasedProducts);
		}

		void OnDisconnected (Activity activity)
		{
			if (activity != null)
			{
				PopConnection (activity);
			}
		}

		void OnInAppBillingError (InAppBillingErrorType error, string message)
		{
			LogError (IProductManager.TAG, "OnInAppBillingError {0} {1}", error, message);
			if (ProductManagerPurchaseProcessingError != null)
			{
				ProductManagerPurchaseProcessingError (message);
			}
		}

		void OnProductPurchasedError (int responseCode, string sku)
		{
			LogError (IProductManager.TAG, "OnProductPurchasedError {0} {1}", GetResponseDesc (responseCode), sku);
			if (ProductManagerProductPurchaseFailed != null)
			{
				ProductManagerProductPurchaseFailed (_ContentPackByProductId [sku]);
			}
		}

		/// <summary>
		/// A product already in the list is not validated again. Otherwise the raw purchase data
		/// and signature are wrapped in an IMPurchase and checked by the server. On success the id
		/// is added and saved, and the succeeded event fires; on rejection the failed event fires.
		/// The inventory-updated event fires in every case.
		/// </summary>
		async void OnProductPurchased (int response, Purchase purchase, string purchaseData, string purchaseSignature)
		{
			LogInfo (IProductManager.TAG, "OnProductPurchased {0} {1} {2} {3}", GetResponseDesc (response), purchase, purchaseData, purchaseSignature);
			if (!_PurchasedProducts.Contains(purchase.ProductId))
			{
				var i = new IMPurchase(ItemType.Product, purchaseData, purchaseSignature);
				if (await ServerValidate(i))
				{
					_PurchasedProducts.Add(purchase.ProductId);
					PersistPurchase();
					if (ProductManagerProductPurchaseSucceeded != null)
					{
						ProductManagerProductPurchaseSucceeded(_ContentPackByProductId[purchase.ProductId]);
					}
				}
				else if (ProductManagerProductPurchaseFailed != null)
				{
					ProductManagerProductPurchaseFailed(_ContentPackByProductId[purchase.ProductId]);
				}
			}
			if (ProductManagerInventoryUpdated != null)
			{
				ProductManagerInventoryUpdated();
			}
		}

		void OnPurchaseFailedValidation (Purchase purchase, string purchaseData, string purchaseSignature)
		{
			LogError (IProductManager.TAG, "OnPurchaseFailedValidation {0} {1} {2}", purchase, purchaseData, purchaseSignature);
			if (ProductManagerProductPurchaseFailed != null)
			{
				ProductManagerProductPurchaseFailed (_ContentPackByProductId[purchase.ProductId]);
			}
		}

		void OnGetProductsError (int responseCode, Bundle ownedItems)
		{
			LogError (IProductManager.TAG, "OnGetProductsError {0} {1}", GetResponseDesc (responseCode), ownedItems);
		}

		void OnInvalidOwnedItemsBundleReturned (Bundle ownedItems)
		{
			LogError (IProductManager.TAG, "OnInvalidOwnedItemsBundleReturned {0}", ownedItems);
		}

		void InAppBillingProcesingError (string message)
		{
			LogError (IProductManager.TAG, "InAppBillingProcesingError: {0}", message);
			if (ProductManagerPurchaseProcessingError != null)
			{
				ProductManagerPurchaseProcessingError (message);
			}
		}

		void OnUserCanceled ()
		{
			LogInfo (IProductManager.TAG, "OnUserCanceled");
			if (ProductManagerProductPurchaseCanceled != null)
			{
				ProductManagerProductPurchaseCanceled (_ContentPackByProductId [_PurchasingProduct]);
			}
		}

		void QueryInventoryError (int responseCode, Bundle skuDetails)
		{
			LogError (IProductManager.TAG, "QueryInventoryError {0}", GetResponseDesc (responseCode), skuDetails);
		}

		void BuyProductError (int responseCode, string sku)
		{
			LogError (IProductManager.TAG, "BuyProductError {0} {1}", GetResponseDesc (responseCode), sku);
			// By the table in GetResponseDesc, 7 is "Item Already Owned". So no failure is
			// reported; owned products are re-read, which lets an owned but unrecorded purchase be
			// validated and added.
			if (responseCode == 7)
			{
				RefreshOwnedProducts ();
			}
			else
			{
				LogError (IProductManager.TAG, GetResponseDesc (responseCode));
				if (ProductManagerProductPurchaseFailed != null)
				{
					ProductManagerProductPurchaseFailed (_ContentPackByProductId [_PurchasingProduct]);
				}
			}
		}

		/// <summary>
		/// Lists owned items synchronously while holding the lock, then validates on a pool task
		/// those not yet in the local list, one at a time. Each accepted id is added, and the
		/// inventory-updated event is raised on the UI thread.
		/// </summary>
		void RefreshOwnedProducts ()
		{
			lock (_ServiceConnections)
			{
				if (CurrentConnection != null)
				{
					if (CurrentConnection.Connected && (CurrentConnection.Service != null))
					{
						var myPurchases = QueryPurchases (Application.Context);
						Task.Factory.StartNew (async () =>
						{
							foreach (var p in myPurchases.FindAll (p => !_PurchasedProducts.Contains (p.ProductId)))
							{
								if (await ServerValidate (p))
								{
									_PurchasedProducts.Add (p.ProductId);
									InvokeOnMainThread(() =>
									{
										if (ProductManagerInventoryUpdated != null)
										{
											ProductManagerInventoryUpdated();
										}
									});
								}
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// POSTs {"receipt": parsed purchase JSON, "signature": signature} to the "android" path
		/// under the validation endpoint, with IMAuthenticator using the access key and shared
		/// secret. The answer counts only if the status is 200 and IMAuthenticator.ResponseIsValid
		/// accepts it with the shared secret.
		/// </summary>
		async Task<bool> ServerValidate (IMPurchase purchase)
		{
			LogInfo (IProductManager.TAG, "ServerValidate");
			try
			{
				// Instantiate rest request for purchases/android
				var restClient = new RestClient (Path.Combine (_ValidationEndpoint, "android"));
				var authenticator = new IMAuthenticator (_AccessKeyId, _SharedSecret);
				restClient.Authenticator = authenticator;
				var request = new RestRequest (Method.POST);
				request.AddHeader ("Content-Type", "application/json");
				var body = new Dictionary<string, object> ();
				body.Add ("receipt", JsonConvert.DeserializeObject<Dictionary<string, object>> (purchase.OriginalJson));
				body.Add ("signature", purchase.Signature);
				request.AddJsonBody (body);
				// Execute request to /purchases/android
				IRestResponse response = await restClient.ExecuteTaskAsync (request);
				if ((response.StatusCode == System.Net.HttpStatusCode.OK) && IMAuthenticator.ResponseIsValid(response, _SharedSecret))
				{
					var responseParsed = JObject.Parse (response.Content);
					if (responseParsed != null)
					{
						var data = responseParsed ["data"];
						// A missing status becomes -1, so it cannot pass the status == 0 check
						// below.
						var status = data.Value<int?> ("status") ?? -1;
						var packageName = data.Value<string> ("packageName");
						var productId = data.Value<string> ("productId");
						var purchaseToken = data.Value<string> ("purchaseToken");
						var isValid = responseParsed.Value<bool?> ("isValid") ?? false;

						bool httpCodeSuccess = status == 0;
						bool productIdEquals = purchase.ProductId.Equals (productId);
						bool packageNameEquals = purchase.PackageName.Equals (packageName);
						bool purchaseTokenEquals = purchase.PurchaseToken.Equals (purchaseToken);

						// All five checks must hold. isValid must be true, data.status must be 0,
						// and productId, packageName and purchaseToken must equal the purchase's
						// own values. This rejects a valid answer that describes a different
						// purchase.
						if (isValid && httpCodeSuccess && productIdEquals && packageNameEquals && purchaseTokenEquals)
						{
							LogInfo (IProductManager.TAG, "Purchase valid");
							return true;
						}
					}
					else
					{
						LogError (IProductManager.TAG, "Server response error");
					}
				}
				else
				{
					if (response.ErrorException != null)
					{
						LogError (IProductManager.TAG, response.ErrorException, "Error validating receipt");
					}
					else
					{
						LogError (IProductManager.TAG, response.ErrorMessage ?? "Error validating receipt");
					}
				}
			}
			catch (Exception ex)
			{
				LogError (IProductManager.TAG, ex, "Error validating receipt");
			}
			LogError (IProductManager.TAG, "Purchase invalid");
			return false;
		}

		/// <summary>
		/// Formats a response code as "code:text". For example, -1003 is at or below -1000, so the
		/// index is -1000 - (-1003) = 3, giving "-1003:Purchase signature verification failed".
		/// -1011 gives index 11, which is past the 11 helper entries, so it yields "-1011:Unknown
		/// IAB Helper Error". 4 gives "4:Item unavailable", and -5 gives "-5:Unknown".
		/// </summary>
		public static string GetResponseDesc (int code)
		{
			string[] iabMsgs = { "0:OK", "1:User Canceled", "2:Unknown",
				"3:Billing Unavailable", "4:Item unavailable",
				"5:Developer Error", "6:Error", "7:Item Already Owned",
				"8:Item not owned" };
			string[] iabhelperMsgs = { "0:OK", "-1001:Remote exception during initialization",
				"-1002:Bad response received",
				"-1003:Purchase signature verification failed",
				"-1004:Send intent failed",
				"-1005:User cancelled", "-1006:Unknown purchase response",
				"-1007:Missing token", "-1008:Unknown error",
				"-1009:Subscriptions not available",
				"-1010:Invalid consumption attempt" };

			if (code <= IABHELPER_ERROR_BASE) {
				var index = IABHELPER_ERROR_BASE - code;
				if (index >= 0 && index < iabhelperMsgs.Length) {
					return iabhelperMsgs [index];
				} else {
					return code + ":Unknown IAB Helper Error";
				}
			} else if (code < 0 || code >= iabMsgs.Length)
				return code + ":Unknown";
			else
				return iabMsgs [code];
		}

		/// <summary>
		/// Pages through the service's owned items, following INAPP_CONTINUATION_TOKEN until it is
		/// empty. A non-zero response or a bundle missing any of the three lists stops the loop and
		/// returns the purchases gathered so far. It relies on CurrentConnection and its Service
		/// being non-null, which RefreshOwnedProducts checks first.
		/// </summary>
		List<IMPurchase> QueryPurchases(Context context, string itemType = ItemType.Product)
		{
			LogDebug (IProductManager.TAG, "Querying owned items, item type: " + itemType);
			LogDebug (IProductManager.TAG, "Package name: " + context.PackageName);
			var continuationToken = ((string)null);
			var r = new List<IMPurchase> ();
			do
			{
				LogDebug (IProductManager.TAG, "Calling getPurchases with continuation token: " + continuationToken);
				var ownedItems = CurrentConnection.Service.GetPurchases (3, context.PackageName, itemType, continuationToken);
				var response = GetResponseCodeFromBundle(ownedItems);
				LogDebug (IProductManager.TAG, "Owned items response: " + response);

				if (response != 0)
				{
					LogDebug (IProductManager.TAG, "getPurchases() failed: " + GetResponseDesc (response));
					return r;
				}
				if (!ownedItems.ContainsKey("INAPP_PURCHASE_ITEM_LIST") || !ownedItems.ContainsKey("INAPP_PURCHASE_DATA_LIST") ||
					!ownedItems.ContainsKey("INAPP_DATA_SIGNATURE_LIST"))
				{
					LogError (IProductManager.TAG, "Bundle returned from getPurchases() doesn't contain required fields.");
					return r;
				}

				var ownedSkus = ownedItems.GetStringArrayList("INAPP_PURCHASE_ITEM_LIST");
				var purchaseDataList = ownedItems.GetStringArrayList("INAPP_PURCHASE_DATA_LIST");
				var signatureList = ownedItems.GetStringArrayList("INAPP_DATA_SIGNATURE_LIST");
				// The three lists are read by the same index, so entry i of each describes the
				// same purchase.
				for (var i = 0; i < purchaseDataList.Count; ++i)
				{
					var purchaseData = purchaseDataList [i];
					var signature = signatureList [i];
					var sku = ownedSkus [i];
					// Each item's signature is checked locally against the app public key. Items
					// that fail are logged and left out. An empty token is only warned about, and
					// the item is still kept.
					if (Security.VerifyPurchase(_PublicKey, purchaseData, signature))
					{
						LogDebug (IProductManager.TAG, "Sku is owned: " + sku);
						var purchase = new IMPurchase(itemType, purchaseData, signature);

						if (TextUtils.IsEmpty(purchase.PurchaseToken))
						{
							LogWarn (IProductManager.TAG, "BUG: empty/null token!");
							LogDebug (IProductManager.TAG, "Purchase data: " + purchaseData);
						}

						r.Add(purchase);
					}
					else
					{
						LogWarn (IProductManager.TAG, "Purchase signature verification **FAILED**. Not adding item.");
						LogDebug (IProductManager.TAG, "   Purchase data: " + purchaseData);
						LogDebug (IProductManager.TAG, "   Signature: " + signature);
					}
				}
				continuationToken = ownedItems.GetString("INAPP_CONTINUATION_TOKEN");
				LogDebug (IProductManager.TAG, "Continuation token: " + continuationToken);
			} while (!TextUtils.IsEmpty(continuationToken));
			return r;
		}

		/// <summary>
		/// The billing response code in a service answer; a bundle without one means OK (0).
		/// </summary>
		static int GetResponseCodeFromBundle (Bundle bundle)
		{
			return bundle.GetInt ("RESPONSE_CODE", 0);
		}

		static void InvokeOnMainThread (Action action)
		{
			MiscUtils.RunOnUIThread (action);
		}

		private static int IABHELPER_ERROR_BASE = -1000;

		/// <summary>
		/// A Purchase built from the raw store JSON. It keeps the original JSON and signature,
		/// which ServerValidate sends to the server.
		/// </summary>
		class IMPurchase : Purchase
		{
			public IMPurchase(string itemType, string jsonPurchaseInfo, string signature)
			{
				this.ItemType = itemType;
				this.OriginalJson = jsonPurchaseInfo;
				var o = JToken.Parse(jsonPurchaseInfo);
				OrderId = o.Value<string>("orderId") ?? string.Empty;
				PackageName = o.Value<string>("packageName") ?? string.Empty;
				ProductId = o.Value<string>("productId") ?? string.Empty;
				PurchaseTime = o.Value<long?>("purchaseTime") ?? 0;
				PurchaseState = o.Value<int?>("purchaseState") ?? 0;
				DeveloperPayload = o.Value<string>("developerPayload") ?? string.Empty;
				// Missing fields default to an empty string or 0. The token is read from "token"
				// first and from "purchaseToken" otherwise.
				PurchaseToken = o.Value<string> ("token") ?? o.Value<string>("purchaseToken") ?? string.Empty;
				Signature = signature;
			}

			public string ItemType { get; set; }
			public string OriginalJson { get; set; }
			public string Signature { get; set; }
		}
		#endregion
		/// <summary>
		/// Cache key for the validated product id list.
		/// </summary>
		private static string VALIDATED_PRODUCTS_KEY = "VALIDATED_PRODUCTS";

		#region encryption

		/// <summary>
		/// Akavache block encryption that uses the protected entropy, derived from the encryption
		/// key and the device's Android ID, for every block.
		/// </summary>
		public class EncryptionProvider : Akavache.IEncryptionProvider
		{
			byte[] _Entropy;

			public EncryptionProvider(string encryptionKey)
			{
				var deviceId = Android.Provider.Settings.Secure.GetString (Android.App.Application.Context.ContentResolver, 
					Android.Provider.Settings.Secure.AndroidId);
				// The key and the Android ID are joined as a UTF-8 string and protected with no
				// extra entropy. The result is held only in this protected form.
				_Entropy = Akavache.ProtectedData.Protect (System.Text.Encoding.UTF8.GetBytes (encryptionKey + deviceId), null);
			}

			public IObservable<byte[]> EncryptBlock(byte[] block)
			{
				// The entropy is unprotected anew on each call and passed as the entropy for
				// protecting the block. DecryptBlock mirrors this with Unprotect.
				return Observable.Return(Akavache.ProtectedData.Protect(block, Akavache.ProtectedData.Unprotect(_Entropy, null)));
			}

			public IObservable<byte[]> DecryptBlock(byte[] block)
			{
				return Observable.Return(Akavache.ProtectedData.Unprotect(block, Akavache.ProtectedData.Unprotect(_Entropy, null)));
			}
		}
		#endregion encryption

	}
}
