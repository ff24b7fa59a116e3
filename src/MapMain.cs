using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mission map: hands the chain's missions to MissionManager and gives the icons.
/// </summary>
public class MapMain : MonoBehaviour
{
	public static MapMain instance;

	// The head of the chain of mission buttons
	public MapItem firstItem;

	[HideInInspector]
	public List<UITexture> missionAvatars = new List<UITexture>();

	public string currentSprite;
	public string lockedSprite;
	// Sprite of a completed mission for each difficulty
	public string[] difficultySprites;

	void Awake()
	{
		instance = this;
		MissionManager.Instance.missions.Clear();
		missionAvatars.Clear();
		for (MapItem item = firstItem; item != null; item = item.NextItem)
		{
			MissionManager.Instance.missions.Add(item.Mission);
			missionAvatars.Add(item.avatar);
		}
	}

	void Start()
	{
		FacebookCatManager.instance.GetMissionAvatars();
	}

	// -1 is the current mission, -2 a locked one, otherwise the difficulty it was completed on
	public string GetMissionSprite(int index)
	{
		if (index == -1)
			return currentSprite;
		if (index == -2)
			return lockedSprite;
		return difficultySprites[index];
	}

	public void UpdateMapIcons()
	{
		for (MapItem item = firstItem; item != null; item = item.NextItem)
			item.SetIcon();
	}
}
