/*
 * Writes a message to the Unity console through Debug.Log.
 */
using UnityEngine;

public static class Util
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
