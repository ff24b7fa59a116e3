/*
 * Shows the current mission index on this label in non-release builds and clears the label in
 * release builds.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class MissionIdLog : MonoBehaviour
{	
	void Start()
	{
		UILabel thisLabel = GetComponent<UILabel>();
		if (thisLabel != null)
		{
			thisLabel.text = AppParameters.CurrentReleaseType == AppParameters.ReleaseType.Release ? 
				string.Empty : "Mission: " + MissionManager.Instance.Current.missionIndex;
		}
	}
}
