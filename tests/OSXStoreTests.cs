using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

public class OSXStoreTests
{
	// The native stand-in's own settings, which only a test sets.
	[DllImport ("OSXStoreKit")]
	static extern void OSXStoreKitStandIn_SetPurchaseAnswer (int answer);
	[DllImport ("OSXStoreKit")]
	static extern void OSXStoreKitStandIn_SetProductFile (string path);
	/// <summary>
	/// These are the answers passed to OSXStoreKitStandIn_SetPurchaseAnswer; the tests below expect
	/// them to come back as Failed, Purchased and Deferred.
	/// </summary>
	const int Unpaid = 0, Bought = 1, Deferred = 2;

	/// <summary>
	/// This is a shared instance, so the constructor resets every field that a test relies on.
	/// </summary>
	OSXInAppPurchaseManager store = OSXInAppPurchaseManager.instance;
	List<OSX_Result> loads = new List<OSX_Result> (), restores = new List<OSX_Result> ();
	List<OSXStoreKitResponse> transactions = new List<OSXStoreKitResponse> ();

	public OSXStoreTests ()
	{
		OSXStoreKitStandIn_SetPurchaseAnswer (Unpaid);
		OSXStoreKitStandIn_SetProductFile (Path.Combine (AppContext.BaseDirectory, "OSXStoreKitProducts.txt"));
		// gold_pack is listed twice, along with an id the product file lacks, to check that
		// loading keeps each known product once and drops unknown ones.
		OSXNativeSettings.Instance.InAppProducts = new List<string> { "gold_pack", "remove_ads", "gold_pack", "not_in_store" };
		// Both flags are cleared so that every test's loadStore starts from an unloaded state.
		store.IsStoreLoaded = false;
		store.IsWaitingLoadResult = false;
		store.products.Clear ();
		// These method groups route each callback result into this test's own list.
		store.OnStoreKitInitComplete = loads.Add;
		store.OnRestoreComplete = restores.Add;
		store.OnTransactionComplete = transactions.Add;
	}

	[Fact]
	public void LoadingParsesEachKnownProductOnce ()
	{
		store.loadStore ();
		Assert.True (loads.Single ().IsSucceeded);
		Assert.True (store.IsStoreLoaded);
		Assert.Equal (new[] { "gold_pack", "remove_ads" }, store.products.Select (p => p.id));
		Assert.Equal ("2.99", store.GetProductById ("remove_ads").price);
		Assert.Null (store.GetProductById ("not_in_store"));
	}

	[Fact]
	public void AFailedInitClearsBothFlagsSoLoadingCanRunAgain ()
	{
		OSXStoreKitStandIn_SetProductFile ("/nonexistent/products.txt");
		store.loadStore ();
		Assert.False (loads.Single ().IsSucceeded);
		Assert.Equal (1, loads[0].error.code);
		// Neither flag may stay set after a failed init, or the second loadStore below could not
		// run.
		Assert.False (store.IsStoreLoaded || store.IsWaitingLoadResult);
		OSXStoreKitStandIn_SetProductFile (Path.Combine (AppContext.BaseDirectory, "OSXStoreKitProducts.txt"));
		store.loadStore ();
		Assert.True (store.IsStoreLoaded);
	}

	[Fact]
	public void BuyAndRestoreBeforeLoadingSendNothingAndFailAtOnce ()
	{
		store.buyProduct ("gold_pack");
		store.restorePurchases ();
		Assert.Empty (transactions);
		Assert.False (restores.Single ().IsSucceeded);
	}

	[Fact]
	public void AnUnpaidBuyComesBackFailedThroughTheActionAndTheEvent ()
	{
		var events = new List<OSXStoreKitResponse> ();
		// This also subscribes to the onTransactionComplete event, to check that the event and the
		// OnTransactionComplete action receive the same response object.
		OSXInAppPurchaseManager.OSXStoreKitResponse_Event onEvent = events.Add;
		store.onTransactionComplete += onEvent;
		store.loadStore ();
		store.buyProduct ("gold_pack");
		// Unsubscribed at once, because the instance outlives this test.
		store.onTransactionComplete -= onEvent;
		Assert.Equal (OSXInAppPurchaseState.Failed, transactions.Single ().state);
		Assert.Equal ("gold_pack", transactions[0].productIdentifier);
		Assert.Same (transactions[0], events.Single ());
	}

	[Fact]
	public void APaidPurchaseIsVerifiedAndRestored ()
	{
		OSXStoreKitVerificationResponse verification = null;
		store.OnVerificationComplete = response => verification = response;
		store.loadStore ();
		OSXStoreKitStandIn_SetPurchaseAnswer (Bought);
		store.buyProduct ("remove_ads");
		Assert.Equal (OSXInAppPurchaseState.Purchased, transactions.Single ().state);
		// Verification against the sandbox server constant reports through OnVerificationComplete,
		// and its receipt must match the one from the transaction.
		store.verifyLastPurchase (OSXInAppPurchaseManager.SANDBOX_VERIFICATION_SERVER);
		Assert.Equal (0, verification.status);
		Assert.Equal ("remove_ads", verification.productIdentifier);
		Assert.Equal (transactions[0].receipt, verification.receipt);
		// After a paid purchase, restoring must report it again as a Restored transaction and give
		// one successful restore result.
		store.restorePurchases ();
		Assert.Contains (transactions, t => t.state == OSXInAppPurchaseState.Restored && t.productIdentifier == "remove_ads");
		Assert.True (restores.Single ().IsSucceeded);
	}

	[Fact]
	public void ADeferredPurchaseComesBackDeferred ()
	{
		store.loadStore ();
		OSXStoreKitStandIn_SetPurchaseAnswer (Deferred);
		store.buyProduct ("gold_pack");
		Assert.Equal (OSXInAppPurchaseState.Deferred, transactions.Single ().state);
	}
}
