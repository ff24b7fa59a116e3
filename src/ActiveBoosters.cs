using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Icons of the boosters used in the current run.
/// </summary>
public class ActiveBoosters : MonoBehaviour
{
	public static ActiveBoosters instance;

	public List<UISprite> icons;

	// Sprite of each booster, in the order of Boosters.Booster
	public string[] boosterSprites;

	void Awake()
	{
		instance = this;
	}

	public void SetBoostersIcons()
	{
		int i = 0;
		foreach (Boosters.Booster booster in Enum.GetValues(typeof(Boosters.Booster)))
		{
			if (Boosters.IsActive(booster) && i < icons.Count)
			{
				icons[i].spriteName = boosterSprites[(int)booster];
				NGUITools.SetActive(icons[i++].gameObject, true);
			}
		}
		for (; i < icons.Count; i++)
			NGUITools.SetActive(icons[i].gameObject, false);
	}

	public void ShowActiveBoosters()
	{
		NGUITools.SetActive(gameObject, true);
	}

	public void HideActiveBoosters()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
