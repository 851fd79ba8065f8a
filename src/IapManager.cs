using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's side of in-app purchases: gem products bought from the store. The store connection
/// itself (initialising with ItemInfoLoader.m_productIds, buying, crediting the gems of a paid
/// product) comes with the billing store; until then the store is never ready, so no product has
/// store info, nothing can be bought and a restore finds nothing.
/// </summary>
public class IapManager : StaticObject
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

	private bool m_isInitialized = false;

	public bool IsInitialized()
	{
		return m_isInitialized;
	}

	/// <summary>
	/// Asks the store for earlier purchases, so a non-consumable bought on another install comes
	/// back. Only gems (consumables) are sold, so there is nothing to restore.
	/// </summary>
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases: the store is not ready, nothing restored.");
			return;
		}

		Debug.Log("RestorePurchases: nothing to restore.");
	}

	public void BuyConsumable(string _productId)
	{
		if (!IsInitialized())
		{
			Debug.Log("BuyConsumable FAIL. Not initialized: " + _productId);
			return;
		}

		throw new System.NotImplementedException("IapManager.BuyConsumable: the billing store is not joined yet");
	}

	/// <summary>
	/// The store's product (price text) for a product id; null until the store is ready.
	/// </summary>
	public Product GetProductInfo(string _productId)
	{
		if (!IsInitialized())
			return null;

		throw new System.NotImplementedException("IapManager.GetProductInfo: the billing store is not joined yet");
	}
}
