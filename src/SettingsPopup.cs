/*
 * Shows the Facebook button in this popup only while FacebookCatManager reports the player signed
 * out, and checks again each time the popup is enabled.
 */
using UnityEngine;

public class SettingsPopup : MonoBehaviour
{
	public static SettingsPopup instance;

	public GameObject facebookButton;

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		SetFacebookButtonVisibility();
	}

	// The sign-in button shows while signed out
	public void SetFacebookButtonVisibility()
	{
		FacebookManager.sessionOpenedEvent -= SetFacebookButtonVisibility;
		NGUITools.SetActive(facebookButton, !FacebookCatManager.instance.loggedIn);
	}
}
