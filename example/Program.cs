// The start: does the engine's part and no more. It sets the device, builds the scene, runs
// frames, plays the user's presses and prints what each job produced.
using System;
using System.Collections.Generic;
using UnityEngine;

// The device: a 2048-pixel-high screen at 264 dpi, a mouse, Android SDK_INT 30.
Screen.height = 2048;
Screen.dpi = 264;
Input.mousePresent = true;
AndroidJavaClass.device["android.os.Build$VERSION"] = new Dictionary<string, object> { { "SDK_INT", 30 } };

// The scene: a monster, one Acid beside it and one far away, a UI object, a shop with two SKUs.
var monster = new GameObject ("Monster").AddComponent<MonsterScript> ();
new GameObject ("Acid").AddComponent<Acid> ().transform.position = new Vector3 (1, 0, 0);
new GameObject ("Far acid").AddComponent<Acid> ().transform.position = new Vector3 (30, 0, 0);
var ui = new GameObject ("UI");
ui.AddComponent<MUI_setup_Scaler> ();
var shopObject = new GameObject ("Shop");
shopObject.AddComponent<ShopEvents> ();
var shop = shopObject.AddComponent<Shop> ();
shop.skus = new[] { "coins_100", "no_ads" };

Engine.Run (2);
Console.WriteLine ("Monster health after 2 s: " + monster.health);
Console.WriteLine ("MUI_data.scale: " + MUI_data.scale + ", UI localScale: " + ui.transform.localScale);
Console.WriteLine ("Platform: android " + Platform.android + ", google " + Platform.google + ", amazon " + Platform.amazon + ", iOS " + Platform.iOS + ", noAds " + Platform.noAds);
Console.WriteLine ("mouseAvailable: " + Platform.mouseAvailable + ", keyboardAvailable: " + Platform.keyboardAvailable + ", Android version: " + Platform.GetAndroidVersion ());

// The macOS store: one id listed twice, one that the store doesn't know.
var store = OSXInAppPurchaseManager.instance;
store.OnStoreKitInitComplete = result => Console.WriteLine ("StoreKit loaded: " + result.IsSucceeded);
store.OnTransactionComplete = response => Console.WriteLine ("Transaction: " + response.productIdentifier + " " + response.state + " " + response.error);
store.OnRestoreComplete = result => Console.WriteLine ("Restore complete: " + result.IsSucceeded);
store.OnVerificationComplete = response => Console.WriteLine ("Verification: status " + response.status + " " + response.originalJSON);
OSXNativeSettings.Instance.InAppProducts.AddRange (new[] { "gold_pack", "remove_ads", "gold_pack", "not_in_store" });
store.loadStore ();
foreach (var product in store.products)
	Console.WriteLine ("Product: " + product.id + ", " + product.title + ", " + product.localizedPrice);
Console.WriteLine ("GetProductById(\"remove_ads\"): " + store.GetProductById ("remove_ads").description);
store.buyProduct ("gold_pack");
store.restorePurchases ();
store.verifyLastPurchase (OSXInAppPurchaseManager.SANDBOX_VERIFICATION_SERVER);

// The Android shop: the user buys a SKU (the store answers unpaid), then one never mapped.
Console.WriteLine ("SKUs on sale: " + string.Join (", ", shop.skusOnSale));
shop.Buy ("coins_100");
Engine.Run (0.1f);
Console.WriteLine ("Purchase of coins_100 failed: code " + shop.lastFailureCode);
shop.Buy ("gems_500");
Engine.Run (0.1f);
Console.WriteLine ("Purchase of gems_500 failed: code " + shop.lastFailureCode);
GameObject.Destroy (shopObject);
