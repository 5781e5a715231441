// Stand-in for the OpenIAB billing library (OnePF), which is not rebuilt: the members that ShopEvents
// calls. It answers from what it is asked, on a later frame, through OpenIABEventManager. A purchase
// answers unpaid unless a test's own call sets OpenIAB.testPurchasesPay.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// All store state lives in static fields, so SKU mappings and owned SKUs outlast scenes and
	/// tests. unbindService clears only the store in use.
	/// </summary>
	public class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "google";
		public const string STORE_AMAZON = "amazon";
	}

	public enum OptionsVerifyMode
	{
		VERIFY_ONLY_KNOWN
	}

	public class Options
	{
		public int checkInventoryTimeoutMs;
		public int discoveryTimeoutMs;
		public bool checkInventory;
		public OptionsVerifyMode verifyMode;
		public string[] prefferedStoreNames;
		public Dictionary<string, string> storeKeys;
	}

	public class Purchase
	{
		public string Sku;
	}

	public class SkuDetails
	{
		public string Sku;
	}

	public class Inventory
	{
		internal List<Purchase> purchases = new List<Purchase> ();
		internal List<SkuDetails> details = new List<SkuDetails> ();

		public List<Purchase> GetAllPurchases ()
		{
			return purchases;
		}

		public List<SkuDetails> GetAllAvailableSkus ()
		{
			return details;
		}
	}

	public class OpenIABEventManager : MonoBehaviour
	{
		public static Action billingSupportedEvent;
		public static Action<string> billingNotSupportedEvent;
		public static Action<Inventory> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<Purchase> purchaseSucceededEvent;
		public static Action<int, string> purchaseFailedEvent;
		public static Action<Purchase> consumePurchaseSucceededEvent;
		public static Action<string> consumePurchaseFailedEvent;

		static OpenIABEventManager instance;
		static List<Action> answers = new List<Action> ();

		internal static void Answer (Action answer)
		{
			if (instance == null) {
				var go = new GameObject ("OpenIABEventManager");
				DontDestroyOnLoad (go);
				instance = go.AddComponent<OpenIABEventManager> ();
			}
			answers.Add (answer);
		}

		void Update ()
		{
			var due = answers.ToArray ();
			answers.Clear ();
			foreach (var answer in due)
				answer ();
		}
	}

	public class OpenIAB
	{
		public static bool testPurchasesPay;
		static string store; // the store in use: null before init and after unbindService
		static Dictionary<string, Dictionary<string, string>> storeSkus = new Dictionary<string, Dictionary<string, string>> ();
		static List<string> owned = new List<string> ();

		public static void mapSku (string sku, string storeName, string storeSku)
		{
			if (!storeSkus.ContainsKey (storeName))
				storeSkus[storeName] = new Dictionary<string, string> ();
			storeSkus[storeName][sku] = storeSku;
		}

		public static void init (Options options)
		{
			// Only prefferedStoreNames is read here; storeKeys, verifyMode and the timeouts in
			// Options are ignored, whereas OpenIAB hands them to its store setup.
			store = Array.Find (options.prefferedStoreNames, name => name == OpenIAB_Android.STORE_GOOGLE || name == OpenIAB_Android.STORE_AMAZON);
			if (store != null)
				OpenIABEventManager.Answer (() => OpenIABEventManager.billingSupportedEvent?.Invoke ());
			else
				OpenIABEventManager.Answer (() => OpenIABEventManager.billingNotSupportedEvent?.Invoke ("Billing is not supported by these stores"));
		}

		static bool Mapped (string sku)
		{
			return store != null && storeSkus.ContainsKey (store) && storeSkus[store].ContainsKey (sku);
		}

		public static void queryInventory (string[] skus)
		{
			if (store == null) {
				OpenIABEventManager.Answer (() => OpenIABEventManager.queryInventoryFailedEvent?.Invoke ("Billing is not set up"));
				return;
			}
			var inventory = new Inventory ();
			foreach (var sku in owned)
				inventory.purchases.Add (new Purchase { Sku = sku });
			foreach (var sku in skus)
				if (Mapped (sku))
					inventory.details.Add (new SkuDetails { Sku = sku });
			OpenIABEventManager.Answer (() => OpenIABEventManager.queryInventorySucceededEvent?.Invoke (inventory));
		}

		public static void purchaseProduct (string sku, string developerPayload)
		{
			if (!Mapped (sku)) {
				OpenIABEventManager.Answer (() => OpenIABEventManager.purchaseFailedEvent?.Invoke (4, "Item unavailable: " + sku));
			} else if (!testPurchasesPay) {
				OpenIABEventManager.Answer (() => OpenIABEventManager.purchaseFailedEvent?.Invoke (1, "Payment was not made"));
			} else {
				if (!owned.Contains (sku))
					owned.Add (sku);
				var purchase = new Purchase { Sku = sku };
				OpenIABEventManager.Answer (() => OpenIABEventManager.purchaseSucceededEvent?.Invoke (purchase));
			}
		}

		public static void unbindService ()
		{
			store = null;
		}
	}
}
