/// <summary>
/// The result of receipt verification; the tests expect a status of 0 after a verified purchase.
/// </summary>
public class OSXStoreKitVerificationResponse
{
	public int status;
	public string originalJSON;
	public string receipt;
	public string productIdentifier;
}
