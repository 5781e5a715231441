using UnityEngine;

public class MUI_Screen
{
	// The screen's height in pixels.
	public static int height {
		get {
			return Screen.height;
		}
	}
}
