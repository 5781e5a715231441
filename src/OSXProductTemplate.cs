/// <summary>
/// One store product as parsed on load; every field, price included, is a string.
/// </summary>
public class OSXProductTemplate
{
	public string id;
	public string title;
	public string description;
	public string localizedPrice;
	public string price;
	public string currencyCode;
	public string currencySymbol;
}
