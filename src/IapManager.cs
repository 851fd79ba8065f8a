using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's side of in-app purchases: gem packs bought from the store through Unity IAP. Start sets
/// the store up with ItemInfoLoader.m_productIds, which the lobby fills (set_iap_info) on the same frame
/// it first calls instance(). Until the store answers, no product has store info and nothing can be
/// bought; a restore asked before then runs once it has. A paid purchase credits the gems of the "Gem"
/// row with that pid.
/// </summary>
public class IapManager : StaticObject, IStoreListener
{
	private static IapManager s_instance = null;

	public static IapManager instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "IapManager";
			s_instance = obj.AddComponent(typeof(IapManager)) as IapManager;
		}
		return s_instance;
	}

	private IStoreController m_storeController = null;
	private IExtensionProvider m_storeExtensionProvider = null;
	private bool m_restoreAsked = false;

	void Start()
	{
		if (null == m_storeController)
			InitializePurchasing();
	}

	public void InitializePurchasing()
	{
		if (IsInitialized())
			return;

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string productId in ItemInfoLoader.instance().m_productIds)
			builder.AddProduct(productId, ProductType.Consumable);

		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		return m_storeController != null && m_storeExtensionProvider != null;
	}

	/// <summary>
	/// Asks the store to hand back earlier purchases; each one comes back through ProcessPurchase.
	/// </summary>
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("Restore: waits for the store to be set up");
			m_restoreAsked = true;
			return;
		}

		m_storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
			Debug.Log("Restore: the store answered " + result);
		});
	}

	public void BuyConsumable(string _productId)
	{
		if (!IsInitialized())
		{
			Debug.Log("Buy " + _productId + ": the store is not set up");
			return;
		}

		Product product = m_storeController.products.WithID(_productId);
		if (null == product)
		{
			Debug.Log("Buy " + _productId + ": the store has no such product");
			return;
		}

		m_storeController.InitiatePurchase(product);
	}

	/// <summary>
	/// The store's product (price text) for a product id; null until the store is ready.
	/// </summary>
	public Product GetProductInfo(string _productId)
	{
		if (!IsInitialized())
			return null;

		return m_storeController.products.WithID(_productId);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_storeController = controller;
		m_storeExtensionProvider = extensions;
		if (m_restoreAsked)
			RestorePurchases();
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("The store could not be set up: " + error);
	}

	/// <summary>
	/// A paid purchase: the gems of the "Gem" row with that pid (fValue + fValue2) are credited
	/// (the curGems setter saves them) and the purchase is reported.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Product product = args.purchasedProduct;
		foreach (_ItemInfo _item in ItemInfoLoader.instance().m_items["Gem"])
		{
			string pid;
			if (_item.id <= 0 || !_item.dicStat.TryGetValue("pid", out pid) || !String.Equals(pid, product.definition.id, StringComparison.Ordinal))
				continue;

			Globals.instance().curGems += (int)(_item.fValue + _item.fValue2);

			FacebookManager.instance().ReportPurchase(product.definition.id, (float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
			return PurchaseProcessingResult.Complete;
		}

		Debug.Log("Paid for " + product.definition.id + ", which no gem row sells");
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log("Not paid for " + product.definition.id + ": " + failureReason);
	}
}
