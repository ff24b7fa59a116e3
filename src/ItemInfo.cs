/*
 * Serializable single lane cell holding an item type code and a height.
 */
using System;

[Serializable]
public class ItemInfo
{
	public int Type;
	public float Height;
}
