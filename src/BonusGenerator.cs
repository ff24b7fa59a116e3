using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the bonuses that the floor generator places, and keeps one of each type on the track.
/// </summary>
public class BonusGenerator : MonoBehaviour
{
	[Serializable]
	public class BonusChance
	{
		public Item.TypeItem type;
		public float chance;
	}

	public List<BonusChance> bonuses = new List<BonusChance>();

	private Dictionary<Item.TypeItem, Transform> lastBonuses = new Dictionary<Item.TypeItem, Transform>();

	// Weighted by chances; an entry of type Null gives no bonus
	public Item.TypeItem GetRandomBonus()
	{
		float sum = 0;
		foreach (var bonus in bonuses)
			sum += bonus.chance;
		float rndValue = UnityEngine.Random.Range(0.0f, sum);
		sum = 0;
		foreach (var bonus in bonuses)
		{
			sum += bonus.chance;
			if (rndValue < sum)
				return bonus.type;
		}
		return Item.TypeItem.Null;
	}

	// False while the last bonus of this type is still on the track
	public bool CanGenerateBonus(Item.TypeItem type)
	{
		Transform last;
		return !lastBonuses.TryGetValue(type, out last) || last == null || !last.gameObject.activeInHierarchy;
	}

	public void AddLastGeneratedBonus(Item.TypeItem type, Transform bonus)
	{
		lastBonuses[type] = bonus;
	}

	public void RemoveBonus(Transform item)
	{
		foreach (var pair in new List<KeyValuePair<Item.TypeItem, Transform>>(lastBonuses))
			if (pair.Value == item)
				lastBonuses.Remove(pair.Key);
	}
}
