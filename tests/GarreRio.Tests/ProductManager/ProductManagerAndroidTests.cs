using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GarreRio.Tests.Content;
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

		readonly WebServer _Server = new WebServer();

		public ProductManagerAndroidTests()
		{
			TestStore.Reset();
		}

		public void Dispose()
		{
			TestStore.Reset();
			_Server.Dispose();
		}

		void ServerAnswers(string body, bool signed)
		{
			_Server.Answer(ValidationPath, body);
			if (signed) {
				var date = DateTime.UtcNow.ToString("o");
				using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
					_Server.ResponseHeaders["x-im-signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(date + " " + body)));
				_Server.ResponseHeaders["x-im-date"] = date;
			}
		}

		static string Answer(bool isValid, string productId)
		{
			return "{\"isValid\":" + (isValid ? "true" : "false") + ",\"data\":{\"status\":0,\"packageName\":\"com.selrebex.test\",\"productId\":\"" + productId + "\",\"purchaseToken\":\"tok-1\"}}";
		}

		/// <summary>Connects to the store; returns the manager and a count of inventory updates.</summary>
		ProductManagerAndroid Connect(out Func<int> updates)
		{
			var manager = new ProductManagerAndroid("public-key", "pm-tests-" + Guid.NewGuid(), _Server.Url + "/api/iap/v1/verify", "NCAAF", Secret, false);
			var count = 0;
			manager.ProductManagerInventoryUpdated += () => Interlocked.Increment(ref count);
			manager.InitializeInAppBillingServiceConnection(new Android.App.Activity());
			updates = () => Volatile.Read(ref count);
			return manager;
		}

		static void WaitFor(Func<bool> condition)
		{
			var until = DateTime.UtcNow.AddSeconds(15);
			while (!condition() && DateTime.UtcNow < until)
				Thread.Sleep(20);
		}

		[Fact]
		public void NothingOwnedIsNotPurchased()
		{
			Func<int> updates;
			var manager = Connect(out updates);
			WaitFor(() => updates() >= 1);

			Assert.Equal(1, updates());
			Assert.True(manager.Initialized);
			Assert.False(manager.ProductIsPurchased(ProductId));
			Assert.Empty(_Server.Requested);
		}

		[Fact]
		public void OwnedPurchaseCountsOnceTheServerConfirmsIt()
		{
			TestStore.OwnedItems.Add(Tuple.Create(ProductId, PurchaseJson, "store-signature"));
			TestStore.SignaturesVerify = true;
			ServerAnswers(Answer(true, ProductId), true);

			Func<int> updates;
			var manager = Connect(out updates);
			WaitFor(() => updates() >= 2);

			Assert.Equal(2, updates());
			Assert.True(manager.ProductIsPurchased(ProductId));
		}

		[Theory]
		[InlineData(false, ProductId, true)]
		[InlineData(true, "com.test.other", true)]
		[InlineData(true, ProductId, false)]
		public void OwnedPurchaseTheServerDoesNotConfirmIsNotPurchased(bool isValid, string productId, bool signed)
		{
			TestStore.OwnedItems.Add(Tuple.Create(ProductId, PurchaseJson, "store-signature"));
			TestStore.SignaturesVerify = true;
			ServerAnswers(Answer(isValid, productId), signed);

			Func<int> updates;
			var manager = Connect(out updates);
			WaitFor(() => _Server.Requested.Contains(ValidationPath));
			Thread.Sleep(500);

			Assert.Contains(ValidationPath, _Server.Requested);
			Assert.Equal(1, updates());
			Assert.False(manager.ProductIsPurchased(ProductId));
		}
	}
}
