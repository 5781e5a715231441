/*
 * Sends each message unchanged to Unity's Debug.Log.
 */
using UnityEngine;

public class DevConsole
{
	public static void Log (string message)
	{
		Debug.Log (message);
	}
}
