/*
 * Connects Unity code to a native macOS StoreKit plugin. A singleton is created on first access
 * and registers its static handlers with the plugin. `loadStore` then sends the configured product
 * ids as one comma-joined string. The plugin answers through the handlers with pipe-delimited
 * messages, which are parsed into result objects. Each result goes first to the matching public
 * Action field and then to the matching C# event if it has handlers. Buying and restoring need the
 * store to be flagged loaded, which the store-data handler does. Verification results take their
 * product id from the last bought or restored product.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AOT;

public class OSXInAppPurchaseManager : MonoBehaviour {
	
	public const string APPLE_VERIFICATION_SERVER =  "https://buy.itunes.apple.com/verifyReceipt";
	public const string SANDBOX_VERIFICATION_SERVER =  "https://sandbox.itunes.apple.com/verifyReceipt";
	
	/// <summary>
	/// These Action fields start as empty delegates, so they can be invoked without a null check;
	/// the events below start null, which is why every handler checks them first.
	/// </summary>
	public  Action<OSX_Result> OnStoreKitInitComplete = delegate {};
	
	public  Action<OSX_Result> OnRestoreComplete = delegate {};
	
	public  Action<OSXStoreKitVerificationResponse> OnVerificationComplete = delegate {};
	
	public  Action<OSXStoreKitResponse> OnTransactionComplete = delegate {};
	
	//Action Events
	public event OSX_Result_Event onStoreKitInitComplete;
	
	public event OSX_Result_Event onRestoreComplete;
	
	public event OSXStoreKitVerificationResponse_Event onVerificationComplete;
	
	public event OSXStoreKitResponse_Event onTransactionComplete;
	
	//--------------------------------------
	//  PRIVATE VARS
	//--------------------------------------
	
	private bool  _IsStoreLoaded =  false;
	/// <summary>
	/// Set while a load request is pending, so repeated `loadStore` calls do nothing; the failure
	/// handler and the non-empty store-data handler clear it.
	/// </summary>
	private bool  _IsWaitingLoadResult =  false;
	
	private static OSXInAppPurchaseManager _instance;
	/// <summary>
	/// Static and shared by all handlers: written by `onProductBought` for purchases and restores,
	/// read by `onVerificationResult`, and null until one arrives.
	/// </summary>
	private static string lastPurchasedProduct;
	private bool _IsInAppPurchasesEnabled = true;
	
	
	private List<string> _productsIds =  new  List<string>();
	private List<OSXProductTemplate>  _products  =  new  List<OSXProductTemplate>();
	
	// Handed to the native side once, and kept here so that they are never collected.
	private static osxNativeCallback[] nativeCallbacks = {onStoreKitStart, onStoreKitInitFailed, onStoreDataReceived, onVerificationResult, onProductStateDeferred, onProductBought, onTransactionFailed, onRestoreTransaction};
	
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXSetCallback(int index, osxNativeCallback callback);
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXLoadStore(string productIds);
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXBuyProduct(string productId);
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXRestorePurchases();
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXVerifyLastPurchase(string url);
	
	//--------------------------------------
	// INITIALIZE
	//--------------------------------------
	
	public static OSXInAppPurchaseManager instance {
		get {
			// Only the first access creates the object, keeps it across scene loads and registers
			// the handlers, so registration happens once per created instance.
			if(_instance  ==  null) {
				var  go  =  new GameObject("OSXInAppPurchaseManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<OSXInAppPurchaseManager>();
				// The array position is the index the plugin is given, so reordering
				// `nativeCallbacks` changes which native event reaches which handler.
				for(var i  =  0; i < nativeCallbacks.Length; i++) {
					_OSXSetCallback(i, nativeCallbacks[i]);
				}
			}
			
			return _instance;
		}
	}

	public void loadStore() {
		// A failed load clears the waiting flag, so `loadStore` can be called again; once loaded,
		// it never sends a new request.
		if(_IsStoreLoaded)  return;
		if(_IsWaitingLoadResult) return;
		_IsWaitingLoadResult = true;
		
		
		
		// Ids from the settings are merged with any already added through `addProductId`;
		// `addProductId` drops duplicates.
		foreach(string productId in OSXNativeSettings.Instance.InAppProducts) {
			addProductId(productId);
		}
		
		// For ids "a", "b", "c" the loop builds "a,b,c": a comma goes before every id but the
		// first. No ids gives an empty string.
		var full_id_string  =  string.Empty;
		var productsCount  =  _productsIds.Count;
		for(var i  =  0; i < productsCount; i++) {
			if(i != 0) {
				full_id_string  +=  ",";
			}
			full_id_string += _productsIds[i];
		}
		
		_OSXLoadStore(full_id_string);
	}
	
	
	
	//--------------------------------------
	//  PUBLIC METHODS
	//--------------------------------------
	
	public void buyProduct(string productId) {
		// Returns with only a log warning and no callback if the store isn't loaded or purchases
		// are disabled.
		if(!_IsStoreLoaded )  {
			Debug.LogWarning("buyProduct shouldn't be called before store kit initialized");
			return;
		}
		
		if(!_IsInAppPurchasesEnabled) {
			Debug.LogWarning("In App Purchases Disabled");
			return;
		}
		
		_OSXBuyProduct(productId);
	}
	
	
	public void addProductId(string productId)  {
		// Duplicates are ignored. Ids added after a successful load are never sent, because
		// `loadStore` returns early from then on.
		if(_productsIds.Contains(productId) == true) return;
		_productsIds.Add(productId);
	}
	

	public OSXProductTemplate GetProductById(string id) {
		// Linear search over the loaded products; returns null when no product has that id.
		foreach(OSXProductTemplate tpl in products) {
			if(tpl.id.Equals(id)) {
				return tpl;
			}
		}
		
		return null;
	}
	
	public void restorePurchases() {
		// Reports failure at once on both channels instead of calling the plugin.
		if(!_IsStoreLoaded || !_IsInAppPurchasesEnabled) {
			OnRestoreComplete(new OSX_Result(false));
			if (onRestoreComplete != null) {
				onRestoreComplete(new OSX_Result(false));
			}
			return;
		}
		
		_OSXRestorePurchases();
	}
	
	
	
	public void verifyLastPurchase(string url) {
		// The url is passed through as is; no store state is checked here.
		_OSXVerifyLastPurchase(url);
	}
	
	//--------------------------------------
	// USEFULLL METHODS
	//--------------------------------------
	
	public  List<OSXProductTemplate>  products {
		get {
			// Returns the live list, so anything added or removed by a caller changes what
			// `GetProductById` finds.
			return _products;
		}
	}
	
	public  bool  IsStoreLoaded {
		get {
			return _IsStoreLoaded;
		}
		set {
			_IsStoreLoaded = value;
		}
	}
	
	public  bool  IsInAppPurchasesEnabled {
		get {
			return _IsInAppPurchasesEnabled;
		}
		set {
			_IsInAppPurchasesEnabled = value;
		}
	}
	
	
	public  bool  IsWaitingLoadResult {
		get {
			return _IsWaitingLoadResult;
		}
		set {
			_IsWaitingLoadResult  =  value;
		}
	}
	
	//--------------------------------------
	// HANDLERS
	//--------------------------------------
	
	
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onStoreKitStart(bool result, string message) {
		// The plugin's start flag becomes the enabled state that `buyProduct` and
		// `restorePurchases` check.
		instance.IsInAppPurchasesEnabled = result;
	}
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onStoreKitInitFailed(bool result, string message) {
		
		
		
		// The message is "code|description"; for example, "2|text" gives code 2 and description
		// "text".
		var data  =  message.Split("|"[0]);
		
		
		OSX_Error error =  new OSX_Error();
		error.code = System.Convert.ToInt32(data[0]);
		error.description = data[1];
		
		
		// Clearing both flags lets a later `loadStore` try again.
		instance.IsStoreLoaded  = false;
		instance.IsWaitingLoadResult  =  false;
		
		OSX_Result response  =  new OSX_Result(false);
		response.error  =  error;
		
		instance.OnStoreKitInitComplete(response);
		//Action
		if (instance.onStoreKitInitComplete != null) {
			instance.onStoreKitInitComplete(response);
		}
	}
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onStoreDataReceived(bool result, string message) {
		
		//no buy items available
		if(message.Equals(string.Empty)) {
			
			// Reports success with no products, but leaves both load flags as they are, so the
			// waiting flag stays set.
			Debug.Log("InAppPurchaseManager, no products avaiable: " + instance.products.Count);
			OSX_Result noProductsResponse  =  new OSX_Result(true);
			
			instance.OnStoreKitInitComplete(noProductsResponse);
			//Action
			if (instance.onStoreKitInitComplete != null) {
				instance.onStoreKitInitComplete(noProductsResponse);
			}
			return;
		}
		
		var productFields  =  message.Split("|"[0]);
		// Each product takes seven consecutive fields: id, title, description, localizedPrice,
		// price, currencyCode, currencySymbol. For example, 14 fields make two templates, read at
		// i = 0 and i = 7.
		for(var i  =  0; i < productFields.Length; i = i + 7) {
			
			var tpl  =  new OSXProductTemplate();
			tpl.id = productFields[i];
			tpl.title = productFields[i + 1];
			tpl.description = productFields[i + 2];
			tpl.localizedPrice = productFields[i + 3];
			tpl.price = productFields[i + 4];
			tpl.currencyCode = productFields[i + 5];
			tpl.currencySymbol = productFields[i + 6];
			instance.products.Add(tpl);
		}
		
		
		Debug.Log("InAppPurchaseManager, tottal products loaded: " + instance.products.Count);
		// Buying and restoring are allowed from here on.
		instance.IsStoreLoaded = true;
		instance.IsWaitingLoadResult  =  false;
		
		OSX_Result response =  new OSX_Result(true);
		instance.OnStoreKitInitComplete(response);
		//Action
		if (instance.onStoreKitInitComplete != null) {
			instance.onStoreKitInitComplete(response);
		}
	}
	
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onVerificationResult(bool result, string message) {
		
		// The message is "status|JSON|receipt". The product id is not in it, so it comes from
		// `lastPurchasedProduct`.
		var data  =  message.Split("|"[0]);
		var status  =  System.Convert.ToInt32(data[0]);
		var originalJSON  =  data[1];
		var receipt  =  data[2];
		
		
		OSXStoreKitVerificationResponse response  =  new OSXStoreKitVerificationResponse();
		response.status  =  status;
		response.originalJSON  =  originalJSON;
		response.receipt  =  receipt;
		response.productIdentifier  =  lastPurchasedProduct;
		
		
		instance.OnVerificationComplete(response);
		//Action
		if (instance.onVerificationComplete != null) {
			instance.onVerificationComplete(response);
		}
	}
	
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onProductStateDeferred(bool result, string message) {
		OSXStoreKitResponse response  =  new OSXStoreKitResponse();
		// A deferred message carries only the product id, so the response has no receipt or error.
		response.productIdentifier  =  message;
		response.state  =  OSXInAppPurchaseState.Deferred;
		
		instance.OnTransactionComplete(response);
		//Action
		if (instance.onTransactionComplete != null) {
			instance.onTransactionComplete(response);
		}
	}
	
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onProductBought(bool result, string message) {
		
		
		var data  =  message.Split("|"[0]);
		var productIdentifier  =  data[0];
		var restored  =  false;
		
		
		// The second field "0" marks a restored transaction; any other value counts as a new
		// purchase. For example, "id|0|r" gives Restored.
		if(data[1].Equals("0")) {
			restored  =  true;
		} 
		
		var receipt  =  data[2];
		
		OSXStoreKitResponse response  =  new OSXStoreKitResponse();
		response.productIdentifier  =  productIdentifier;
		response.receipt  =  receipt;
		
		if(restored) {
			response.state  =  OSXInAppPurchaseState.Restored;
		} else {
			response.state  =  OSXInAppPurchaseState.Purchased;
		}
		
		
		// Stored for both purchased and restored products, so a later verification reports the
		// most recent one.
		lastPurchasedProduct  =  response.productIdentifier;
		
		instance.OnTransactionComplete(response);
		//Action
		if (instance.onTransactionComplete != null) {
			instance.onTransactionComplete(response);
		}
	}
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onTransactionFailed(bool result, string message) {
		
		OSXMessage.Create("onTransactionFailed", message);
		// After being passed to `OSXMessage.Create`, the message is split as "productId|error".
		var data  =  message.Split("|"[0]);
		
		var productIdentifier  =  data[0];
		var error  =  data[1];


		OSXStoreKitResponse response  =  new OSXStoreKitResponse();
		response.productIdentifier  =  productIdentifier;
		response.error  =  error;
		response.state  =  OSXInAppPurchaseState.Failed;
		
		instance.OnTransactionComplete(response);
		//Action
		if (instance.onTransactionComplete != null) {
			instance.onTransactionComplete(response);
		}
	}
	
	
	[MonoPInvokeCallback (typeof (osxNativeCallback))]
	static void onRestoreTransaction(bool result, string message) {
		
		// The plugin's result flag maps straight to the restore result; the message is ignored.
		if(result) {
			instance.OnRestoreComplete(new OSX_Result(true));
			//Action
			if (instance.onRestoreComplete != null) {
				instance.onRestoreComplete(new OSX_Result(true));
			}
		} else {
			instance.OnRestoreComplete(new OSX_Result(false));
			//Action
			if (instance.onRestoreComplete != null) {
				instance.onRestoreComplete(new OSX_Result(false));
			}
		}
	}
	
	//--------------------------------------
	// 	DELEGATES 
	//--------------------------------------
	
	
	public delegate void osxNativeCallback(bool result, string message);
	
	/// <summary>
	/// The event delegate types each take the single result object that the matching Action field
	/// also receives.
	/// </summary>
	public delegate void OSXStoreKitResponse_Event(OSXStoreKitResponse arg);
	public delegate void OSXStoreKitVerificationResponse_Event(OSXStoreKitVerificationResponse arg);
	public delegate void OSX_Result_Event(OSX_Result arg);
}
