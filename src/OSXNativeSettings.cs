using System.Collections.Generic;

public class OSXNativeSettings
{
	private static OSXNativeSettings _instance;

	// The product ids that loadStore asks the store for.
	public List<string> InAppProducts = new List<string>();

	public static OSXNativeSettings Instance {
		get {
			if(_instance == null) {
				_instance = new OSXNativeSettings();
			}

			return _instance;
		}
	}
}
