/*
 * Shows a native alert by calling into the OSXStoreKit native library through P/Invoke.
 */
using System.Runtime.InteropServices;

public class OSXMessage
{
	[DllImport ("OSXStoreKit")]
	private static extern void _OSXShowMessage(string title, string message);

	// Shows a native alert.
	public static void Create(string title, string message) {
		_OSXShowMessage(title, message);
	}
}
