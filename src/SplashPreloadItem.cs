using System;
using UnityEngine;

/// <summary>
/// A prefab that the splash preloads into the pool, and how many instances.
/// </summary>
[Serializable]
public class SplashPreloadItem
{
	public Transform Item;
	public int Count;
}
