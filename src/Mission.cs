/*
 * Serializable mission data whose progress is kept in PlayerPrefs, under keys built from
 * missionIndex and a data kind. Two missions with the same index therefore share saved state.
 * Completion and recent and top difficulty are stored as strings and parsed back, defaulting to
 * false and Easy when absent. MissionLength turns the chunk settings into a track length, adjusted
 * by the start position whenever a GameController instance exists.
 */
using UnityEngine;
using System;

[Serializable]
public class Mission
{
	public int missionIndex;
	public string missionName = string.Empty;
	public string missionDescription = string.Empty;
	[HideInInspector]
	public Vector2 iconPosition;
	[HideInInspector]
	public Difficulty missionDifficulty;
	public int[] prize;
	public int chunkLength;
	public int numberOfChunks;
	
	public Setting setting;
	
	private enum MissionData { Complete, TopDifficulty, RecentDifficulty };
	
	private string GetMissionDataStorageKey(MissionData dataType)
	{
		// For example, missionIndex 3 with Complete gives the key "Mission_3_Complete".
		return string.Format("Mission_{0}_{1}", missionIndex.ToString(), dataType);
	}
	
	public bool IsMissionCompleted
	{
		get { return bool.Parse(PlayerPrefs.GetString(GetMissionDataStorageKey(MissionData.Complete), bool.FalseString)); }
		set { PlayerPrefs.SetString(GetMissionDataStorageKey(MissionData.Complete), value.ToString()); }
	}
	
	public Difficulty RecentDifficulty
	{
		get { return (Difficulty)Enum.Parse(typeof(Difficulty), PlayerPrefs.GetString(GetMissionDataStorageKey(MissionData.RecentDifficulty), Difficulty.Easy.ToString())); }
		set { PlayerPrefs.SetString(GetMissionDataStorageKey(MissionData.RecentDifficulty), value.ToString()); }
	}
	
	public Difficulty TopDifficulty
	{
		get { return (Difficulty)Enum.Parse(typeof(Difficulty), PlayerPrefs.GetString(GetMissionDataStorageKey(MissionData.TopDifficulty), Difficulty.Easy.ToString())); }
		set { PlayerPrefs.SetString(GetMissionDataStorageKey(MissionData.TopDifficulty), value.ToString()); }
	}

	public float MissionLength
	{
		get
		{
			float additionalLength = setting == Setting.Normal ? 30f : 0f; // additional distance between pieces of track
			// Example: chunkLength 4, numberOfChunks 3 and the Normal setting give 4*3*50 + 2*30 =
			// 660, before the start-position adjustment below.
			float length = chunkLength * numberOfChunks * 50f + (numberOfChunks - 1) * additionalLength;
			if (GameController.instace != null)
			{
				length += 50f - GameController.instace.posStart.z;
			}
			return length;
		}
	}
}
