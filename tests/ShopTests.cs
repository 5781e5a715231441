using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;
using Xunit;

public class ShopTests
{
	public ShopTests ()
	{
		Engine.LoadScene ();
		OpenIAB.testPurchasesPay = false;
	}

	// Another receiver on the shop's object, to see the order of ShopEvents' messages.
	class Recorder : MonoBehaviour
	{
		public List<string> messages = new List<string> ();

		void OnOpenIABProcessPurchase (Purchase purchase)
		{
			messages.Add ("purchase " + purchase.Sku);
		}

		void OnOpenIABReceivedSkuDetails (List<SkuDetails> skuList)
		{
			messages.Add ("details");
		}
	}

	static Shop NewShop (params string[] skus)
	{
		var go = new GameObject ("Shop");
		go.AddComponent<ShopEvents> ();
		go.AddComponent<Shop> ().skus = skus;
		go.AddComponent<Recorder> ();
		// 0.25 s is eight 1/32 s frames, enough for init and then the inventory query, each of
		// which is answered on a later frame.
		Engine.Run (0.25f);
		return go.GetComponent<Shop> ();
	}

	[Fact]
	public void AfterStartTheShopReceivesTheDetailsOfItsSkus ()
	{
		var shop = NewShop ("coins", "no_ads");
		Assert.Equal (new[] { "coins", "no_ads" }, shop.skusOnSale);
	}

	[Fact]
	public void AnUnpaidBuyReachesTheShopAsAFailureCode ()
	{
		var shop = NewShop ("coins");
		shop.Buy ("coins");
		Engine.Run (0.1f);
		Assert.NotEqual (0, shop.lastFailureCode);
		Assert.Empty (shop.skusOwned);
	}

	[Fact]
	public void APaidBuyIsOwnedAndALaterQueryForwardsItBeforeTheDetails ()
	{
		OpenIAB.testPurchasesPay = true;
		var shop = NewShop ("gems");
		shop.Buy ("gems");
		Engine.Run (0.1f);
		Assert.Equal (new[] { "gems" }, shop.skusOwned);
		// Loading a scene destroys the first shop, but the stub's owned list survives, so the new
		// shop's query reports gems as bought before the details arrive.
		Engine.LoadScene ();
		var later = NewShop ("gems");
		Assert.Equal (new[] { "purchase gems", "details" }, later.gameObject.GetComponent<Recorder> ().messages);
	}

	[Fact]
	public void OnAmazonSkusAreMappedForTheAmazonStore ()
	{
		// Platform.amazon is static, so the finally block restores it even when the assertion
		// fails.
		Platform.amazon = true;
		try {
			Assert.Equal (new[] { "amazon_coins" }, NewShop ("amazon_coins").skusOnSale);
		} finally {
			Platform.amazon = false;
		}
	}

	[Fact]
	public void DestroyingTheObjectUnbindsOpenIABOnlyAfterInit ()
	{
		var shop = NewShop ("coins");
		var eventsOnly = new GameObject ("Events only");
		eventsOnly.AddComponent<ShopEvents> ();
		Engine.Run (0.1f);
		string failure = null;
		Action<string> onFailed = error => failure = error;
		OpenIABEventManager.queryInventoryFailedEvent += onFailed;
		try {
			// Only Shop sends Init, so this ShopEvents was never initialized; destroying it must
			// leave the store bound, and the query must succeed.
			GameObject.Destroy (eventsOnly);
			OpenIAB.queryInventory (new[] { "coins" });
			Engine.Run (0.1f);
			Assert.Null (failure);
			// The shop's ShopEvents was initialized, so destroying its object unbinds OpenIAB, and
			// the next query fails because no store is in use.
			GameObject.Destroy (shop.gameObject);
			OpenIAB.queryInventory (new[] { "coins" });
			Engine.Run (0.1f);
			Assert.NotNull (failure);
		} finally {
			OpenIABEventManager.queryInventoryFailedEvent -= onFailed;
		}
	}
}
