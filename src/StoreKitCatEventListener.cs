using System.Collections.Generic;
using UnityEngine;
using Prime31;

/// <summary>
/// Forwards Google billing plugin events to StoreKitExternalManager, and only while this component
/// is enabled. A billing-support event allows payments, inventory results supply the SKU prices,
/// and a purchase success or failure first clears blockButton and then hands off.
/// </summary>
public class StoreKitCatEventListener : MonoBehaviour
{
	void OnEnable()
	{
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
	}

	/// <summary>
	/// The plugin events are static, so without this they would keep calling into a disabled or
	/// destroyed listener.
	/// </summary>
	void OnDisable()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
	}

	void billingSupportedEvent()
	{
		StoreKitExternalManager.canMakePayments = true;
	}

	void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		StoreKitExternalManager.instance.setPrices(skus);
	}

	void purchaseSucceededEvent(GooglePurchase purchase)
	{
		StoreKitExternalManager.instance.blockButton = false;
		StoreKitExternalManager.instance.SuccessfulPurchase(purchase);
	}

	/// <summary>
	/// Passing true shows the plugin's error text to the player right away.
	/// </summary>
	void purchaseFailedEvent(string error)
	{
		StoreKitExternalManager.instance.blockButton = false;
		StoreKitExternalManager.instance.setError(error, true);
	}
}
