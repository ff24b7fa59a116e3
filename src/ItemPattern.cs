/*
 * Two serializable grids of rows, each row a LineItem of five ItemInfo cells. ItemPattern has 32
 * rows with zero heights and carries a difficulty value. TransitionPattern has 19 rows whose
 * heights come from a fixed profile. Both constructors create every row and cell, so a freshly
 * built pattern has no null entries. Both expose an indexer and an items property that returns the
 * instance itself.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemPattern
{
	public const int ITEMS_COUNT = 32;
	public const int LANES_COUNT = 5;

	public const int MIN_DIFFICULTY = 0;
	public const int MAX_DIFFICULTY = 1000;

	public int difficulty = 0;
	public string name;

	
	public ItemPattern items
	{
		get
		{ 
			return this; 
		}
	}
	
	public LineItem[] _lines;
	
	public ItemPattern()
	{
		// name has no initializer, so this check always assigns "pattern" when the constructor
		// runs.
		if (string.IsNullOrEmpty(name))
		{
			name = "pattern";
		}

		_lines = new LineItem[ITEMS_COUNT];
		for(int i =0;i<ITEMS_COUNT;i++)
		{
			LineItem l = new LineItem();
			// The literal 5 matches the length of LineItem.items; a larger bound would throw
			// IndexOutOfRangeException.
			for(int ii = 0;ii < 5;ii++)
			{
				l.items[ii] = new ItemInfo();
			}
			_lines[i] = l;
		}
	}
	
	public LineItem this[int index]
	{
		get
		{
			return Lines[index];	
				
		}set
		{
			Lines[index] = value;
		}
	}
	
	public LineItem[] Lines
	{ 
		get
		{
			return _lines;
		} 
	}
}

[Serializable]
public class TransitionPattern
{
	public const int ITEMS_COUNT = 19;
	public const int LANES_COUNT = 5;
	
	public string name;


	
	
	public LineItem[] _lines;
	
	/// <summary>
	/// Profile rises from 0 to a 2.5 plateau and falls to 0.3. Its length must equal ITEMS_COUNT,
	/// because the constructor indexes it with ITEMS_COUNT - i - 1.
	/// </summary>
	private float[] defaultHeight = new float[19] { 0f,0.2f,0.75f,1.35f,1.85f,2.35f,2.5f,2.5f,2.5f,2.5f,2.5f,2.5f,2.35f,2.1f,1.9f,1.75f,1.4f,0.85f,0.3f };
	
	public TransitionPattern()
	{
		if (string.IsNullOrEmpty(name))
		{
			name = "t_pattern";
		}

		_lines = new LineItem[ITEMS_COUNT];
		for(int i =0;i<ITEMS_COUNT;i++)
		{
			LineItem l = new LineItem();
			for(int ii = 0;ii < 5;ii++)
			{
				// Rows read the profile in reverse: row 0 gets defaultHeight[18] = 0.3 and row 18
				// gets defaultHeight[0] = 0. All five lanes in a row share one height.
				l.items[ii] = new ItemInfo(){ Height = defaultHeight[ITEMS_COUNT - i - 1]};
			}
			_lines[i] = l;
		}
	}
	
	public TransitionPattern items
	{
		get
		{ 
			return this; 
		}
	}
	
	public LineItem this[int index]
	{
		get
		{
			return Lines[index];	
				
		}set
		{
			Lines[index] = value;
		}
	}
	
	public LineItem[] Lines
	{ 
		get
		{
			return _lines;
		} 
	}
}
