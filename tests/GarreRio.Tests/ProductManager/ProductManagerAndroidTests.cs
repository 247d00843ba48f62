using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SelreBex.ProductManagerXamarin;
using Xamarin.InAppBilling;
using Xunit;

namespace GarreRio.Tests.ProductManager
{
	/// <summary>
	/// A product counts as bought only when the receipt server confirms the store's purchase with a
	/// signed answer. The store stand-in owns nothing unless a test says so.
	/// </summary>
	public class ProductManagerAndroidTests : IDisposable
	{
		const string Secret = "receipt-secret";
		const string ProductId = "com.test.propack";
		const string PurchaseJson = "{\"orderId\":\"GPA.1\",\"packageName\":\"com.selrebex.test\",\"productId\":\"" + ProductId + "\",\"purchaseTime\":1,\"purchaseState\":0,\"purchaseToken\":\"tok-1\"}";
		const string ValidationPath = "/api/iap/v1/verify/android";

		readonly LoopbackServer _Server = new LoopbackServer();

		public ProductManagerAndroidTests()
		{
			TestStore.Reset();
		}

		public void Dispose()
		{
			TestStore.Reset();
			_Server.Dispose();
		}

		/// <summary>The store owns the product; the receipt server answers whether it is valid, signed or not.</summary>
		void OwnedAndServerAnswers(bool isValid, bool signed)
		{
			TestStore.OwnedItems.Add(Tuple.Create(ProductId, PurchaseJson, "store-signature"));
			TestStore.SignaturesVerify = true;
			var body = "{\"isValid\":" + (isValid ? "true" : "false") + ",\"data\":{\"status\":0,\"packageName\":\"com.selrebex.test\",\"productId\":\"" + ProductId + "\",\"purchaseToken\":\"tok-1\"}}";
			_Server.Answer(ValidationPath, body);
			if (signed) {
				var date = DateTime.UtcNow.ToString("o");
				using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
					_Server.ResponseHeaders["x-im-signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(date + " " + body)));
				_Server.ResponseHeaders["x-im-date"] = date;
			}
		}

		/// <summary>Connects to the store; returns the manager and a count of inventory updates.</summary>
		ProductManagerAndroid Connect(out Func<int> updates)
		{
			var manager = new ProductManagerAndroid("public-key", "pm-tests-" + Guid.NewGuid(), _Server.Url + "api/iap/v1/verify", "NCAAF", Secret, false);
			var count = 0;
			manager.ProductManagerInventoryUpdated += () => Interlocked.Increment(ref count);
			// As in the app, the activity connects on the UI thread, so the store answers after the call returns.
			Android.App.Application.SynchronizationContext.Send(_ => manager.InitializeInAppBillingServiceConnection(new Android.App.Activity()), null);
			updates = () => Volatile.Read(ref count);
			return manager;
		}

		[Fact]
		public void NothingOwnedIsNotPurchased()
		{
			Func<int> updates;
			var manager = Connect(out updates);
			Wait.Until(() => updates() >= 1, 15, () => "no inventory update");

			Assert.Equal(1, updates());
			Assert.True(manager.Initialized);
			Assert.False(manager.ProductIsPurchased(ProductId));
			Assert.Empty(_Server.Requested);
		}

		[Fact]
		public void OwnedPurchaseCountsOnceTheServerConfirmsIt()
		{
			OwnedAndServerAnswers(true, true);

			Func<int> updates;
			var manager = Connect(out updates);
			Wait.Until(() => updates() >= 2, 15, () => updates() + " inventory update(s)");

			Assert.Equal(2, updates());
			Assert.True(manager.ProductIsPurchased(ProductId));
		}

		// A signed "not valid" answer, and a "valid" answer without the server's signature.
		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void OwnedPurchaseTheServerDoesNotConfirmIsNotPurchased(bool isValid, bool signed)
		{
			OwnedAndServerAnswers(isValid, signed);

			Func<int> updates;
			var manager = Connect(out updates);
			Wait.Until(() => _Server.Requested.Contains(ValidationPath), 15, () => "the receipt was not sent");
			Thread.Sleep(500);

			Assert.Equal(1, updates());
			Assert.False(manager.ProductIsPurchased(ProductId));
		}
	}
}
