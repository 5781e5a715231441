/*
 * Runs in-app purchases by sending messages to ShopEvents on the same GameObject and keeping what
 * comes back. Start registers each SKU and then sends Init. Update sends one inventory query once
 * ShopEvents reports a successful init. The replies fill skusOnSale, skusOwned and
 * lastFailureCode.
 */
using System.Collections.Generic;
using UnityEngine;
using OnePF;

/// <summary>
/// The shop logic beside ShopEvents: it drives OpenIAB through ShopEvents' messages and keeps
/// what ShopEvents reports back.
/// </summary>
public class Shop : MonoBehaviour
{
	/// <summary>
	/// Must be set before Start runs, because Start registers these SKUs and the inventory query
	/// sends the same array.
	/// </summary>
	public string[] skus = new string[0];

	public List<string> skusOnSale = new List<string> ();
	public List<string> skusOwned = new List<string> ();
	public int lastFailureCode;

	ShopEvents shopEvents;
	bool inventoryQueried = false;

	void Start ()
	{
		shopEvents = gameObject.GetComponent<ShopEvents> ();
		foreach (var sku in skus)
			gameObject.SendMessage ("AddSku", sku);
		gameObject.SendMessage ("Init");
	}

	void Update ()
	{
		// Update runs every frame, and inventoryQueried makes the query go out only once.
		if (!inventoryQueried && shopEvents._isInitialized && shopEvents._isSucceeded) {
			inventoryQueried = true;
			gameObject.SendMessage ("QueryInventory", skus);
		}
	}

	public void Buy (string sku)
	{
		gameObject.SendMessage ("BuySku", sku);
	}

	void OnOpenIABReceivedSkuDetails (List<SkuDetails> skuList)
	{
		skusOnSale.Clear ();
		foreach (var details in skuList)
			skusOnSale.Add (details.Sku);
	}

	void OnOpenIABProcessPurchase (Purchase purchase)
	{
		// The Contains check keeps skusOwned free of duplicates when a SKU is reported again, such
		// as by a later inventory query.
		if (!skusOwned.Contains (purchase.Sku))
			skusOwned.Add (purchase.Sku);
	}

	void OnOpenIABPurchaseFailed (int errorCode)
	{
		lastFailureCode = errorCode;
	}
}
