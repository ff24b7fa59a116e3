/*
 * One row of five lane cells; the array starts with null entries.
 */
using UnityEngine;
using System;

[Serializable]
public class LineItem
{
	
	public ItemInfo[] items = new ItemInfo[5];

	public ItemInfo this[int index]
	{
		get
		{
			return items[index];	
				
		}set
		{
			items[index] = value;
		}
	}
}
