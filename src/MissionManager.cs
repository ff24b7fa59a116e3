/*
 * Holds the ordered mission list and derives progress from completion flags. Instance is created
 * lazily and survives scene loads, and Awake replaces it with any manager placed in a scene.
 * Current is cached after its first read. It falls back to the first incomplete mission, or else
 * the last one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;



[System.Serializable]
public class MissionManager : MonoBehaviour
{
	private static MissionManager instance;
	public List<Mission> missions;
    private Mission current;
    private Mission next;

	public static MissionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("MissionManager").AddComponent<MissionManager>();
				DontDestroyOnLoad(instance);
                instance.missions = new List<Mission>();
			}
			return instance;
		}
	}

    public void ResetAllMissions()
    {
        foreach (var m in missions)
        {
            m.IsMissionCompleted = false;
        }
    }

    private void Awake()
    {
        instance = this;
    }

	public void OnApplicationQuit()
	{
		instance = null;
	}

    public Mission FirstIncompleted
    {
        get
        {
            for (int i = 0; i < missions.Count; i++)
            {
                if (!missions[i].IsMissionCompleted)
                    return missions[i];
            }
            return null;
        }
    }

    public int PlayerLevel
    {
        get
        {
            int counter = 0;
            // Counts only the completed prefix, so flags completed, completed, incomplete,
            // completed give 2.
            while (counter < missions.Count && missions[counter].IsMissionCompleted)
                counter++;
            return counter;
        }
    }
	
    public Mission Current
    {
        get
        {
            if (current == null)
            {
                current = FirstIncompleted;
            }

            if (current == null)
            {
                if (missions.Count == 0)
                {
                    throw new Exception("Zero missions");
                }
                current = missions[missions.Count - 1];
            }
            return current;
        }
        set { current = value; }
    }

    public Mission Next
    {
        get
        {
            // Indexes the list by missionIndex, so each mission's index must match its list
            // position. At the end of the list, Next returns the current mission.
            if (missions.Count > Current.missionIndex + 1)
            {
                next = missions[Current.missionIndex + 1];
            }
            else
            {
                next = current;
            }
            return next;
        }
    }

    public bool IsMissionAvailable(Mission mission)
    {
        // A mission with index -1 is always available. Otherwise a mission is available when it is
        // completed or is the first incomplete one.
        if (mission.missionIndex == -1) return true;

        return mission.IsMissionCompleted || mission.missionIndex == missions.First(m => !m.IsMissionCompleted).missionIndex;
    }
}
