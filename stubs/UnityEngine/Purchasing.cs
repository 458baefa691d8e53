// Stand-in for Unity IAP and the store behind it (billing is not rebuilt). The store answers every purchase
// unpaid through OnPurchaseFailed; only a test's own call to StoreStandIn.PayForTests makes it pay. Receipts that
// were paid and not yet confirmed stay with the store, as on a phone, and come back at the next initialisation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }
	public interface IPurchasingModule { }
	public interface IStoreConfiguration { }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return receipt != null; } }
	}

	public class ProductCollection
	{
		internal Product[] products;
		public Product[] all { get { return products; } }
		public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		internal string publicKey;

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
		public T Configure<T>() where T : IStoreConfiguration { return (T)(object)this; }
		public void SetPublicKey(string key) { publicKey = key; }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (!StoreStandIn.available) { listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable); return; }
			if (builder.products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
			var store = new StoreStandIn(listener, builder.products);
			listener.OnInitialized(store, store);
		}
	}

	public class StoreStandIn : IStoreController, IExtensionProvider
	{
		/// <summary>Billing on the device; false stands for a phone where it is switched off.</summary>
		public static bool available = true;
		static bool paying;
		static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();

		readonly IStoreListener listener;
		readonly ProductCollection collection = new ProductCollection();

		/// <summary>Only tests call this: the purchases after it are paid.</summary>
		public static void PayForTests(bool pay) { paying = pay; }

		/// <summary>A paid receipt that is not yet confirmed.</summary>
		public static bool IsPending(string productId) { return receipts.ContainsKey(productId); }

		internal StoreStandIn(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			// A receipt still held from an earlier session is only attached to its product here;
			// ProcessPurchase is not called for it. Unity IAP delivers such purchases again
			// through ProcessPurchase after initialisation.
			collection.products = definitions.Select(d => new Product {
				definition = d,
				availableToPurchase = true,
				receipt = receipts.ContainsKey(d.id) ? receipts[d.id] : null,
			}).ToArray();
		}

		public ProductCollection products { get { return collection; } }

		public void InitiatePurchase(Product product)
		{
			if (!paying)
			{
				Engine.Print("store: " + product.definition.id + " not paid");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string token = Guid.NewGuid().ToString("N");
			string json = JsonMapper.ToJson(new Dictionary<string, object> {
				{ "orderId", "GPA." + token.Substring(0, 20) },
				{ "packageName", android.app.Activity.packageName },
				{ "productId", product.definition.id },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseToken", token },
			});
			// The signature is a plain SHA-256 hash of the json. Google Play signs with an RSA
			// key, and the public key set on the builder is never used.
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
			string payload = JsonMapper.ToJson(new Dictionary<string, string> { { "json", json }, { "signature", signature } });
			product.receipt = JsonMapper.ToJson(new Dictionary<string, string> {
				{ "Store", "GooglePlay" }, { "TransactionID", "GPA." + token.Substring(0, 20) }, { "Payload", payload },
			});
			receipts[product.definition.id] = product.receipt;
			Engine.Print("store: " + product.definition.id + " paid");
			// ProcessPurchase runs synchronously inside InitiatePurchase. Unity IAP calls it
			// later, from the store's callback.
			if (listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
		}

		public void ConfirmPendingPurchase(Product product)
		{
			receipts.Remove(product.definition.id);
			product.receipt = null;
		}
	}
}
