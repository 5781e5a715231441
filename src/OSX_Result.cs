/// <summary>
/// A success flag fixed at construction, with an optional error; IsSucceeded is read-only.
/// </summary>
public class OSX_Result
{
	public OSX_Error error;
	private bool _IsSucceeded;

	public OSX_Result(bool IsResultSucceeded) {
		_IsSucceeded = IsResultSucceeded;
	}

	public bool IsSucceeded {
		get {
			return _IsSucceeded;
		}
	}
}
