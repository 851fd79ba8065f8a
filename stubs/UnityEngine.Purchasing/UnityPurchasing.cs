// Stand-in for Unity IAP (UnityEngine.Purchasing): the billing store that IapManager talks to. The store
// service is not rebuilt. UnityPurchasing.Initialize sets up a store with the products the ConfigurationBuilder
// names (with none it fails with NoProductsAvailable) and calls the listener back at once. Every purchase is
// answered unpaid (OnPurchaseFailed with PaymentDeclined); only BillingHost.answerPaid, set by a test itself,
// makes the store answer paid (ProcessPurchase). A restore finds nothing: the store keeps no purchases.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>Host side of the billing stand-in (no Unity IAP counterpart), for tests only.</summary>
	public static class BillingHost
	{
		/// <summary>True: the store answers purchases paid. False (unpaid) unless a test sets it.</summary>
		public static bool answerPaid = false;
	}

	public enum PurchaseProcessingResult { Complete }

	public enum PurchaseFailureReason { PaymentDeclined }

	public enum InitializationFailureReason { NoProductsAvailable }

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		/// <summary>The store's extension of that type; default when it has none.</summary>
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance() { return s_instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!m_products.Exists(d => d.id == id))
				m_products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			Store store = new Store(listener, builder.m_products);
			listener.OnInitialized(store, store);
		}
	}

	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener m_listener;

		internal Store(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			products = new ProductCollection(definitions.ConvertAll(d => new Product(d)));
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			Debug.Log("Purchasing: purchase of " + product.definition.id + " answered " + (BillingHost.answerPaid ? "paid" : "unpaid"));
			if (BillingHost.answerPaid)
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			else
				m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		public T GetExtension<T>()
		{
			return this is T ? (T)(object)this : default(T);
		}

		/// <summary>Hands back the purchases the store still holds for the player: none.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			callback(true);
		}
	}
}
