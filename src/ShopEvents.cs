/*
 * Connects OpenIAB billing callbacks to Unity messages on this GameObject. Start subscribes the
 * handlers to OpenIABEventManager's static events, and OnDestroy removes them and unbinds the
 * service if Init ran. Init and AddSku both pick Google or Amazon from Platform.amazon. Successful
 * purchases, and purchases found in an inventory query, are forwarded by SendMessage so other
 * components on the object can act on them. The billing-support result is kept in two public
 * flags.
 */
using UnityEngine;
using OnePF;

public class ShopEvents : MonoBehaviour
{
	private const string SKU = "sku"; // IAP SKU

	/// <summary>
	/// Both are false until a billing callback arrives. _isInitialized then becomes true on either
	/// outcome, and _isSucceeded tells which outcome it was.
	/// </summary>
	public bool _isInitialized;
	public bool _isSucceeded;

	/// <summary>
	/// Guards Deinit so it unbinds only after Init has run, and only once.
	/// </summary>
	public bool wasInit = false;

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	private void Start()
	{
		// These events are static, so they outlive this component. The handlers are removed again
		// in OnDestroy; any callback raised before Start is missed.
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

		DevConsole.Log ("IAP: ShopEvents: Start");
	}

	private void OnDestroy()
	{
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		Deinit ();
	}

	private void AddSku(string sku)
	{
		if (Platform.amazon) {
			// Maps the SKU to the same name under the store that Init also chooses from
			// Platform.amazon.
			OpenIAB.mapSku (sku, OpenIAB_Android.STORE_AMAZON, sku);
		} else {
			OpenIAB.mapSku (sku, OpenIAB_Android.STORE_GOOGLE, sku);
		}
	}

	private void Init()
	{
		wasInit = true;

		var options = new Options();

		// Timeouts are in milliseconds: 20 s for the inventory check and 10 s for store discovery.
		options.checkInventoryTimeoutMs = 20000;
		options.discoveryTimeoutMs = 10000;
		options.checkInventory = false;
		options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
		// Both branches below replace this default list with a single store.
		options.prefferedStoreNames = new [] { OpenIAB_Android.STORE_GOOGLE, OpenIAB_Android.STORE_AMAZON };
		if (Platform.amazon) {
			string amazonKey = "YOUR_AMAZON_APP_KEY";
			options.storeKeys = new System.Collections.Generic.Dictionary<string, string> { };
			options.prefferedStoreNames = new [] { OpenIAB_Android.STORE_AMAZON };
		} else {
			string googleKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
			options.storeKeys = new System.Collections.Generic.Dictionary<string, string> { { OpenIAB_Android.STORE_GOOGLE, googleKey } };
			options.prefferedStoreNames = new [] { OpenIAB_Android.STORE_GOOGLE };
		}

		DevConsole.Log ("IAP: ShopEvents: init");
		OpenIAB.init(options);
		DevConsole.Log ("IAP: ShopEvents: init end");
	}

	private void Deinit()
	{
		if (wasInit) {
			wasInit = false;
			DevConsole.Log ("IAP: ShopEvents: deinit");
			OpenIAB.unbindService ();
		}
	}

	private void QueryInventory(string[] skus)
	{
		DevConsole.Log ("IAP: ShopEvents: queryInventory skus.Length=" + skus.Length);
		OpenIAB.queryInventory(skus);
	}

	private void BuySku(string sku)
	{
		DevConsole.Log ("IAP: ShopEvents: BuySku " + sku);
		// Passes an empty developer payload.
		OpenIAB.purchaseProduct(sku, string.Empty);
	}

	void billingSupportedEvent ()
	{
		DevConsole.Log ("IAP: ShopEvents: billingSupportedEvent");
		_isInitialized = true;
		_isSucceeded = true;
	}

	void billingNotSupportedEvent (string error)
	{
		DevConsole.Log ("IAP: ShopEvents: billingNotSupportedEvent " + error);
		_isInitialized = true;
		_isSucceeded = false;
	}

	void queryInventorySucceededEvent (Inventory inventory)
	{
		DevConsole.Log ("IAP: ShopEvents: queryInventorySucceededEvent");
		// Existing purchases are replayed before SKU details are sent, so unconsumed purchases
		// still reach the purchase handler.
		var pList = inventory.GetAllPurchases ();
		foreach (var item in pList) {
			DoProcessPurchase (item);
		}

		var skuList = inventory.GetAllAvailableSkus ();
		DevConsole.Log("Available Cnt="+skuList.Count);

		// By default, Unity's SendMessage reports an error if no component on this GameObject has
		// a matching method.
		gameObject.SendMessage ("OnOpenIABReceivedSkuDetails", skuList);
	}

	void DoProcessPurchase (Purchase item)
	{
		DevConsole.Log ("IAP: ShopEvents: DoProcessPurchase " + item.Sku);
		gameObject.SendMessage ("OnOpenIABProcessPurchase", item);
	}

	/// <summary>
	/// Only logs the failure; no message is sent to other components.
	/// </summary>
	void queryInventoryFailedEvent (string error)
	{
		DevConsole.Log ("IAP: ShopEvents: queryInventoryFailedEvent");
		
	}

	void purchaseSucceededEvent (Purchase purchase)
	{
		DevConsole.Log ("IAP: ShopEvents: purchaseSucceededEvent");
		DoProcessPurchase (purchase);
	}

	void purchaseFailedEvent (int errorCode, string errorMessage)
	{
		DevConsole.Log ("IAP: ShopEvents: purchaseFailedEvent");
		// Only the numeric code is forwarded; errorMessage is used for nothing.
		gameObject.SendMessage ("OnOpenIABPurchaseFailed", errorCode);
	}

	/// <summary>
	/// Consume results are only logged; nothing else reacts to them here.
	/// </summary>
	void consumePurchaseSucceededEvent (Purchase purchase)
	{
		DevConsole.Log ("IAP: ShopEvents: consumePurchaseSucceededEvent");
	}

	void consumePurchaseFailedEvent (string error)
	{
		DevConsole.Log ("IAP: ShopEvents: consumePurchaseFailedEvent");
	}
}
