using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's side of in-app purchases: gem packs bought from the store through Unity IAP. Start sets
/// the store up with ItemInfoLoader.m_productIds, which the lobby fills (set_iap_info) on the same frame
/// it first calls instance(). Until the store answers, no product has store info and nothing can be
/// bought. A paid purchase credits the gems of the "Gem" row with that pid.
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
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		m_storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
			Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
		});
	}

	public void BuyConsumable(string _productId)
	{
		if (!IsInitialized())
		{
			Debug.Log("BuyConsumable FAIL. Not initialized: " + _productId);
			return;
		}

		Product product = m_storeController.products.WithID(_productId);
		if (null == product)
		{
			Debug.Log("BuyConsumable FAIL. Not found: " + _productId);
			return;
		}

		Debug.Log("Purchasing product asynchronously: " + product.definition.id);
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
		Debug.Log("OnInitialized: PASS");
		m_storeController = controller;
		m_storeExtensionProvider = extensions;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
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

			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", product.definition.id));
			Globals.instance().curGems += (int)(_item.fValue + _item.fValue2);

			FacebookManager.instance().ReportPurchase(product.definition.id, (float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
			return PurchaseProcessingResult.Complete;
		}

		Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", product.definition.id));
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.id, failureReason));
	}
}
