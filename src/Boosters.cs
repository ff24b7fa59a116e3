using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boosters the player owns (saved) and the ones used in the current run.
/// </summary>
public static class Boosters
{
	public enum Booster
	{
		START, SUPER_START, DOUBLE_COINS, GOLDEN_RAIN
	}

	private static HashSet<Booster> active = new HashSet<Booster>();

	private static string GetBoosterKey(Booster booster)
	{
		return "Booster_" + booster.ToString();
	}

	public static int GetBoostersCount(Booster booster)
	{
		return PlayerPrefs.GetInt(GetBoosterKey(booster), 0);
	}

	public static void AddBoosters(Booster booster, int count)
	{
		PlayerPrefs.SetInt(GetBoosterKey(booster), GetBoostersCount(booster) + count);
	}

	public static bool IsActive(Booster booster)
	{
		return active.Contains(booster);
	}

	// Uses one of each owned booster for this run
	public static void ApplyBoosters()
	{
		foreach (Booster booster in Enum.GetValues(typeof(Booster)))
		{
			int count = GetBoostersCount(booster);
			if (count > 0)
			{
				PlayerPrefs.SetInt(GetBoosterKey(booster), count - 1);
				active.Add(booster);
			}
		}
	}

	public static void OffAllBoosters()
	{
		active.Clear();
	}
}
