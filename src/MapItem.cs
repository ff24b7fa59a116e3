/*
 * Drives one mission entry on the map, where entries form a chain through NextItem and PrevItem.
 * At Start, only the head of the chain (no PrevItem, but a NextItem) walks the whole chain once.
 * It gives each mission its index, sets each icon, scrolls the map toward the first incomplete
 * mission and sorts the MissionManager list to match. A click on an available mission makes it
 * current, fades the camera, stops the music and loads the GamePlay scene once the fade is over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class MapItem : MonoBehaviour
{
    public Mission Mission = new Mission();

    public const string DEBUG_MISSION_ITEM = "_MissionDebug";

    public MapItem NextItem;

    public MapItem PrevItem;

    public UITexture avatar;

    void Start ()
	{
        // An item with neither neighbour stands alone and gets missionIndex -1.
        if (PrevItem == null && NextItem == null)
        {
            Mission.missionIndex = -1;
            return;
        }

        // Every item except the head returns here, so the chain is numbered exactly once.
        if (PrevItem != null || NextItem == null)
        {
            return;
        }

		SetMissionIndices(true);
    }
	
	/// <summary>
	/// SetIcon passes the top difficulty as an int for a completed mission, -1 for the first
	/// incomplete one, and -2 with the button disabled for later ones.
	/// </summary>
	void SetButtonSprite(int index, bool enable = true) {
		var scene = GetComponentInParent<MapMain>();
		if (scene == null) {
			Debug.LogWarning("Map Item placed in wrong place.");
			return;
		}

		var sprite = scene.GetMissionSprite(index);
		var button = GetComponent<UIButton>();
		button.normalSprite = sprite;
		button.enabled = enable;
	}
	
	public void SetIcon() {
		if (Mission == null) return;

		if (Mission.IsMissionCompleted) {
			SetButtonSprite((int)Mission.TopDifficulty);
		} else {
			// Only the first incomplete mission keeps a clickable button.
			if (Mission.missionIndex == MissionManager.Instance.FirstIncompleted.missionIndex) {
				SetButtonSprite(-1);
			} else {
				SetButtonSprite(-2, false);
			}
		}
	}

    public void LoadLevel()
    {
        this.enabled = false;
        Application.LoadLevel("GamePlay");
    }

    public void OnClick()
    {
        if (Mission == null) return;

        if (!MissionManager.Instance.IsMissionAvailable(Mission))
        {
            Util.Log("Mission " + Mission.missionName + " not available.");
            return;
        }

        MissionManager.Instance.Current = Mission;
        TitlePanelsManager.instance.CameraFade();
        SoundManager.StopMusic(3);
        // The load is delayed until the fade ends plus half a second, so a 1 second fade loads the
        // level at 1.5 s.
        Invoke("LoadLevel", TitlePanelsManager.instance.fadeDuration + 0.5f);
    }

    [ContextMenu("Reset mission")]
    void ResetMission()
    {
        Mission.IsMissionCompleted = false;
    }

    [ContextMenu("Set completed")]
    void SetMissionCompleted()
    {
        Mission.IsMissionCompleted = true;
    }

	public void SetMissionIndices(bool drawPath)
	{
        MapItem current = this;
        var missionIndex = 0;
        var positions = new List<Vector3>();
        var blueArrowPos = new Vector3();
		
		while (current != null)
		{
			// Indices count from 0 in chain order, and SetIcon runs after each one is set so its
			// comparison sees the new index.
			current.Mission.missionIndex = missionIndex;
			current.SetIcon();

			if (MissionManager.Instance.FirstIncompleted != null)
			{
				if (missionIndex == MissionManager.Instance.FirstIncompleted.missionIndex)
				{
					// The local position stays (0,0,0) if no item matches the first incomplete
					// mission.
					blueArrowPos = current.transform.localPosition;
				}
			}

            positions.Add(current.transform.position);
			current = current.NextItem;
			missionIndex++;
		}

        if (!Application.loadedLevelName.Equals("GamePlay"))
        {
            var scrollView = GetComponentInParent<UIScrollView>();
            var targetHeight = 176f;
            // The view moves by min(-y + 176, 0): an item at y=300 shifts it by -124, while one at
            // y=100 gives 76, which clamps to 0 and leaves the view still.
            scrollView.MoveRelative(new Vector3(0, Math.Min(-blueArrowPos.y + targetHeight, 0), 0));
        }
        // Sorting by the freshly assigned indices lines the mission list up with the map order.
        MissionManager.Instance.missions.Sort((m1, m2) => m1.missionIndex.CompareTo(m2.missionIndex));
	}
}
