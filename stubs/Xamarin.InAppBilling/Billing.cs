// Stand-in for the Xamarin.InAppBilling component and Google Play billing. It connects while the
// device's Play Store stand-in is present; every buy is answered as not paid (the user cancelled),
// except the next buy that a test's own call to PlayBilling.SucceedNextBuy sets up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using StandIn;

namespace Xamarin.InAppBilling
{
	/// <summary>
	/// Imitates the billing component: Connect sets up a handler only when the device reports a
	/// Play Store, BuyProduct answers through the device to the activity, and HandleActivityResult
	/// turns that answer into OnProductPurchased.
	/// </summary>
	public static class Resource
	{
		public static class String
		{
			public static int library_name;
		}
	}

	public static class ItemType
	{
		public const string Product = "inapp";
	}

	public class Product
	{
		public string ProductId { get; set; }
		public long Price_Amount_Micros { get; set; }
		public string Price_Currency_Code { get; set; }
	}

	public class Purchase
	{
		public string ProductId { get; set; }
	}

	/// <summary>For tests only: what Play answers. Nothing in the app or the example calls it.</summary>
	public static class PlayBilling
	{
		internal static Product Next;

		public static void SucceedNextBuy (string productId, long priceMicros, string currency)
		{
			Next = new Product { ProductId = productId, Price_Amount_Micros = priceMicros, Price_Currency_Code = currency };
		}
	}

	public delegate void OnProductPurchasedDelegate (int response, Purchase purchase, string purchaseData, string purchaseSignature);

	public class BillingHandler
	{
		const int PurchaseRequestCode = 1001;
		readonly Activity _activity;

		internal BillingHandler (Activity activity) { _activity = activity; }

		public event OnProductPurchasedDelegate OnProductPurchased;

		/// <summary>Play's buy flow: the result comes back to the activity's OnActivityResult.</summary>
		public void BuyProduct (string sku, string itemType, string payload)
		{
			Device.Current.Print (string.Format ("Play billing: buy {0} ({1})", sku, itemType));
			var data = new Intent ();
			var next = PlayBilling.Next;
			if (next == null || next.ProductId != sku) {
				data.PutExtra ("RESPONSE_CODE", "1");
				Device.Current.SendResult (_activity, PurchaseRequestCode, Result.Canceled, data);
				return;
			}
			PlayBilling.Next = null;
			var json = JsonSerializer.Serialize (new Dictionary<string, object> {
				{ "orderId", Guid.NewGuid ().ToString ("N") }, { "packageName", _activity.PackageName }, { "productId", sku },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds () }, { "purchaseState", 0 },
				{ "developerPayload", payload }, { "purchaseToken", Guid.NewGuid ().ToString ("N") } });
			data.PutExtra ("RESPONSE_CODE", "0");
			data.PutExtra ("INAPP_PURCHASE_DATA", json);
			// The signature here is a plain SHA-256 hash of the purchase data, not the RSA
			// signature Google Play returns.
			data.PutExtra ("INAPP_DATA_SIGNATURE", Convert.ToBase64String (SHA256.HashData (Encoding.UTF8.GetBytes (json))));
			lock (Known) Known[sku] = next;
			Device.Current.SendResult (_activity, PurchaseRequestCode, Result.Ok, data);
		}

		static readonly Dictionary<string, Product> Known = new Dictionary<string, Product> ();

		public Task<IList<Product>> QueryInventoryAsync (IList<string> skuList, string itemType)
		{
			// Only SKUs bought earlier in this process come back, unlike Google Play, which gives
			// details for any product set up for the app.
			lock (Known)
				return Task.FromResult<IList<Product>> (skuList.Where (Known.ContainsKey).Select (s => Known[s]).ToList ());
		}

		public void HandleActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != PurchaseRequestCode) return;
			if (resultCode != Result.Ok || data.GetStringExtra ("RESPONSE_CODE") != "0") {
				Device.Current.Print ("Play billing: not paid, the user cancelled");
				return;
			}
			var json = data.GetStringExtra ("INAPP_PURCHASE_DATA");
			var purchase = JsonSerializer.Deserialize<Purchase> (json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			OnProductPurchased?.Invoke (0, purchase, json, data.GetStringExtra ("INAPP_DATA_SIGNATURE"));
		}
	}

	public class InAppBillingServiceConnection
	{
		readonly Activity _activity;

		public InAppBillingServiceConnection (Activity activity, string publicKey) { _activity = activity; }

		public bool Connected { get; private set; }
		public BillingHandler BillingHandler { get; private set; }
		public event Action OnConnected;

		/// <summary>Binds to Play's billing service, which is there while the Play Store is.</summary>
		public void Connect ()
		{
			Device.Current.Post (() => {
				if (!Device.Current.PlayStore) {
					Device.Current.Print ("Play billing: no billing service");
					return;
				}
				BillingHandler = new BillingHandler (_activity);
				Connected = true;
				OnConnected?.Invoke ();
			});
		}

		public void Disconnect () { Connected = false; }
	}
}
