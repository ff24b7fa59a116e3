/*
 * Switches the title screen between its main view and one popup at a time (settings, shop, boosts
 * or upgrades). A popup fades in over a dimmed background while the main panels are hidden, and
 * Escape or ReturnToMain fades it out and restores them. currentPopup is the shared state:
 * ShowPopup and HidePopup chain through one-shot tween callbacks, so opening a popup while another
 * is open first fades the old one out. Camera culling and blur change along with these states, and
 * other scripts reach the manager through the static instance set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
public class TitlePanelsManager : MonoBehaviour 
{
	public float fadeDuration = 2.0f;
	public float fadeMax = 0.7f;
	public float popupDuration = 0.2f;
	public GameObject fade;
	public GameObject background;
	public GameObject controls;
	public GameObject map;
	public GameObject mapbottom;
	public GameObject settings;
	public GameObject upgrades;
	public GameObject shopStore;
	public GameObject shopStoreControls;
	public GameObject shopPack;
	public GameObject shopBoosts;
	public GameObject shopBoostsControls;
	public GameObject message;
	public GameObject messageText;
	/// <summary>
	/// Panels shown on the main screen and hidden while a popup is open; filled in Awake.
	/// </summary>
	private List<GameObject> main;
	public BlurEffect blur;
	public static TitlePanelsManager instance;
	private UITweener backgroundTweener;
	public Camera topCamera;
	public Camera backCamera;
	
	/// <summary>
	/// SetCamerasProperties assigns these to the top camera's culling mask, the first for popups
	/// and the second for the main view.
	/// </summary>
	public int ignoreRayCastOnly = 4;
	public int ignoreRayCastAndGround = 260;
	public int backCameraDepth = -100;
	public int topCameraDepth = 50;
	
	/// <summary>
	/// The popup shown or fading in; null on the main screen and also while a popup is fading out.
	/// </summary>
	private GameObject currentPopup;
	
	// Use this for initialization
	void Awake()
	{
		NGUITools.SetActive(fade, true);
		main = new List<GameObject>();
		main.Add(controls);
		main.Add(mapbottom);
		backgroundTweener = background.GetComponent<TweenAlpha>();
		instance = this;
		// With no popup open, HidePopup runs its callback at once, so the screen starts in the
		// main state.
		ReturnToMain();
	}
	
	void SetCamerasProperties(bool main)
	{
		topCamera.depth = topCameraDepth;
		backCamera.depth = backCameraDepth;
		
		if (main)
		{
			blur.enabled = false;
			topCamera.cullingMask = ignoreRayCastAndGround;
		}
		else
		{
			blur.enabled = true;
			topCamera.cullingMask = ignoreRayCastOnly;
		}
	}
	
	public void ReturnToMain()
	{
		// The main panels come back only after the popup's fade-out ends.
		HidePopup(true, delegate()
		{
			foreach(GameObject go in main)
			{
				NGUITools.SetActive(go , true);
			}
			
			NGUITools.SetActive(shopBoostsControls, false);
			NGUITools.SetActive(shopStoreControls, false);
			NGUITools.SetActive(message, false);
			ResourcePanelManager.instance.SetPlusesVisibility(true);
			SetCamerasProperties(true);
		});
	}

	private void HideMain(bool hidePluses, bool resourcesAboveBackground)
	{
		foreach(GameObject go in main)
		{
			NGUITools.SetActive(go , false);
		}
		
		NGUITools.SetActive(controls, false);
		ResourcePanelManager.instance.SetPlusesVisibility(!hidePluses);
		ResourcePanelManager.instance.ResourcesAboveBackground(resourcesAboveBackground);
	}
	
	public TweenAlpha GetOrAddTweener(GameObject go)
	{
		// Reuses the object's existing TweenAlpha and rewrites its range and duration on each
		// call; ignoreTimeScale keeps popups animating when time is scaled.
		TweenAlpha tween = NGUITools.AddMissingComponent<TweenAlpha>(go);
		tween.ignoreTimeScale = true;
		tween.from = 0.0f;
		tween.to = 1.0f;
		tween.duration = popupDuration;
		return tween;
	}

    void HidePopup(bool toMain, EventDelegate.Callback OnComplete)
    {
		if (currentPopup != null)
		{
			GameObject popup = currentPopup;
			// Cleared before the fade, so a ShowPopup called during it opens directly instead of
			// chaining another hide.
			currentPopup = null;

			 EventDelegate.Callback onHidden = delegate()
			{
				NGUITools.SetActive(popup, false);
				// The background fades back only when returning to main and no new popup has taken
				// over meanwhile.
				if (toMain && currentPopup == null) backgroundTweener.PlayReverse();
			};
			 
			TweenAlpha tween = GetOrAddTweener(popup);
			// Both callbacks are one-shot, so they do not pile up on the reused tweener. onHidden
			// is added first and runs before OnComplete, which a popup opened meanwhile skips.
			EventDelegate.Add(tween.onFinished, onHidden, true);
			EventDelegate.Add(tween.onFinished, delegate() { if (currentPopup == null) OnComplete(); }, true);
			tween.PlayReverse();
			tween.ResetToBeginning();
		}
		else OnComplete();
    }
	
	void ShowPopup(GameObject go, bool hidePluses, bool resourcesAboveBackground)
	{
		if (currentPopup == null)
		{
			SetCamerasProperties(false);
			currentPopup = go;
			backgroundTweener.PlayForward();
			backgroundTweener.enabled = true;
			NGUITools.SetActive(backgroundTweener.gameObject, true);
			
			TweenAlpha tween = GetOrAddTweener(go);
			tween.PlayForward();
			tween.ResetToBeginning();
			HideMain(hidePluses, resourcesAboveBackground);
			NGUITools.SetActive(go, true);
		}
		else 
		{
		     // Fades the current popup out first, keeping the dim background, then retries; by
		     // then currentPopup is null, so the first branch runs.
		     EventDelegate.Callback OnHidden = delegate()
			 {
				 ShowPopup(go, hidePluses, resourcesAboveBackground);
			 };
			HidePopup(false, OnHidden);
		}
	}
	
	public void ShowSettings()
	{
		ShowPopup(settings, true, false);
	}

    public void ShowShop()
    {
		StoreKitExternalManager.instance.CheckTime();
		ShowShopCall();	
	}
	public void ShowShopCall()
	{
		ShowPopup(shopStore, true, true);
		// These run at once, even when ShowPopup is still waiting for a fade-out to finish.
		NGUITools.SetActive(shopBoostsControls, false);
		NGUITools.SetActive(shopStoreControls, true);
		
		if (StoreKitExternalManager.isError) 
		{
			StoreKitExternalManager.instance.showError();
		}
	}
	/// <summary>
	/// Shows the label outside the popup flow, so the cameras, blur and background stay as they
	/// are; ReturnToMain hides it again.
	/// </summary>
	public void ShowMessage(string text)
	{
		// Make message visible
		messageText.GetComponent<UILabel>().text = text;
		NGUITools.SetActive(message, true);
	}
	
	public void ShowBoosts()
	{
		ShowPopup(shopBoosts, false, true);
		NGUITools.SetActive(shopBoostsControls, true);
		NGUITools.SetActive(shopStoreControls, false);
	}
	
	public void ShowUpgrades()
	{
		ShowPopup(upgrades, false, true);
	}

    public void CameraFade()
    {
		TweenAlpha tween = fade.GetComponent<TweenAlpha>();
		// Disabled while the range is rewritten, then restarted to fade from 0 up to fadeMax over
		// fadeDuration.
		tween.enabled = false;
		tween.from = 0;
		tween.to = fadeMax;
		tween.duration = fadeDuration;
		tween.ResetToBeginning();
		tween.PlayForward();
		tween.enabled = true;
    }
	void Update() {
		
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ReturnToMain();
		}
	}
}
