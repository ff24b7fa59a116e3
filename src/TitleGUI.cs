/*
 * Button handlers that show or hide the settings object through NGUI activation.
 */
using UnityEngine;

public class TitleGUI : MonoBehaviour {
	
	public GameObject settings;

	public void ShowSettings() {
        NGUITools.SetActive(settings, true);
    }
    
    public void HideSettings() {
        NGUITools.SetActive(settings, false);
    }
}
