/// <summary>
/// The outcome of one StoreKit transaction, carried in OSXStoreKitResponse.state to the transaction
/// callbacks.
/// </summary>
public enum OSXInAppPurchaseState
{
	Purchased,
	Restored,
	Deferred,
	Failed
}
