/// <summary>
/// The error code and text attached to a failed OSX_Result.
/// </summary>
public class OSX_Error
{
	public int code;
	public string description;
}
