/// <summary>
/// One transaction result as passed to the transaction callbacks: product, receipt, error text and
/// state.
/// </summary>
public class OSXStoreKitResponse
{
	public string productIdentifier;
	public string receipt;
	public string error;
	public OSXInAppPurchaseState state;
}
