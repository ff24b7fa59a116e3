/*
 * Switches the gameplay screen between its overlay panels, showing at most one popup at a time
 * over a fading background. Each public Show method first sets up the side panels (resources,
 * progress bar, shop controls) and then calls ShowPopup. If a popup is already open, ShowPopup
 * fades it out through HidePopup and opens the new one from that fade's finish callback. HidePopup
 * fades the popup with a TweenAlpha added on demand, and can also fade the background away when
 * play resumes. The Escape key is routed by which popup is current, and a static instance field
 * exposes the manager to other scripts.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayPanelsManager : MonoBehaviour {

    /// <summary>
    /// Unity creates MonoBehaviours itself, so setup is done in Start, not here.
    /// </summary>
    public GameplayPanelsManager()
    {

    }

    public GameObject beforeLevelStart;
    public GameObject comix;
	public GameObject beforeLevelEnd;
	public GameObject levelEnd;
	public GameObject paused;
	public GameObject countdown;
	public GameObject resources;
    public GameObject shopStore;
    public GameObject shopPack;
    public GameObject shopBoosts;
    public GameObject shopStoreControls;
    public GameObject shopBoostsControls;
    public GameObject difficultySelector;
    public GameObject gameplayProgress;
    public GameObject background;
    public GameObject activeBoosters;
    public GameObject progressBars;
    public GameObject pauseBtn;
    public GameObject magicBox;
    public GameObject rateApp;
    public GameObject message;
    public GameObject messageText;

    /// <summary>
    /// TweenAlpha on the background, fetched in Start. It is played forward when a popup wants the
    /// backdrop and in reverse to clear it.
    /// </summary>
    private UITweener backgroundTweener;


    public GameObject fade;

    public float fadeDuration = 2f;
    public float fadeMax = 0.7f;
    /// <summary>
    /// Seconds for each popup fade, applied in GetOrAddTweener.
    /// </summary>
    public float popupDuration = 0.2f;

    /// <summary>
    /// Picks the target of ReturnFromShop. It stays true until ShowGamePlay runs, so a shop opened
    /// before play leads back to the pre-level panel, and one opened later leads to the
    /// before-level-end panel.
    /// </summary>
    bool returnToBeforeLevelStart = true;

    /// <summary>
    /// PlayerPrefs key set to 1 when the first mission opens with the comic.
    /// </summary>
    public static readonly string comicsShownKey = "comicsShown"; 

    /// <summary>
    /// Popup now on screen, or null. HidePopup clears it as soon as its fade starts, so a following
    /// ShowPopup takes the direct path.
    /// </summary>
    UnityEngine.GameObject currentPopup;
    /// <summary>
    /// Gameplay HUD objects: hidden whenever a popup opens and shown again by ShowGamePlay.
    /// </summary>
    List<GameObject> main;

    void Start()
    {
        main = new List<GameObject>();
        main.Add(activeBoosters);
        main.Add(pauseBtn);

        backgroundTweener = background.GetComponent<TweenAlpha>();

        // Set in Start, so other scripts reading instance before this runs do not see this
        // manager.
        instance = this;
        

        // Mission index 0 opens with the comic. Other missions only show the background, and their
        // pre-level panel comes from AfterInitialFade.
        if (MissionManager.Instance.Current.missionIndex == 0)
        {
            PlayerPrefs.SetInt(comicsShownKey, 1);
            ShowComix();
        }
        else
        {
            NGUITools.SetActive(background, true);
        }

        

        
    }

    /// <summary>
    /// For mission 0 this does nothing, because Start already opened the comic instead.
    /// </summary>
    public void AfterInitialFade()
    {
        if (MissionManager.Instance.Current.missionIndex > 0)
            ShowBeforeLevelStart();
    }

    public void ShowComix()
    {
        ShowPopup(comix, false, false);
    }
    

	public void ShowBeforeLevelStart() {
	    Mission current = MissionManager.Instance.Current;

	    // On a first mission not yet completed, StartDelay starts play directly with no panel.
	    // Otherwise the panel opens, and the difficulty selector is shown only for completed
	    // missions.
	    if (current.missionIndex == 0 && !current.IsMissionCompleted)
        {
            beforeLevelStart.GetComponent<StartDelay>().StartPlay();
        }
        else
	    {
            NGUITools.SetActive(resources, true);
            NGUITools.SetActive(difficultySelector, MissionManager.Instance.Current.IsMissionCompleted);
            MissionProgressBar.instance.HideProgressBar();
            ShowPopup(beforeLevelStart, false, true);
        }
	}

	public void ShowGamePlay() {
        returnToBeforeLevelStart = false;
        // toMain also fades the background out, and the HUD comes back only once that fade has
        // finished.
        HidePopup(delegate()
        {
            foreach (var g in main)
            {
                NGUITools.SetActive(g, true);
            }
            NGUITools.SetActive(resources, true);
            ResourcePanelManager.instance.SetPlusesVisibility(false);

            ResourcePanelManager.instance.ShowMilk(false);
            MissionProgressBar.instance.ShowProgressBar();
        }, true);
	}

	public void ShowPaused() {
        ShowPopup(paused, true, true);
	}

	public void ShowCountDown() {
        // disableBackground is true, so the backdrop fades away while the countdown runs.
        ShowPopup(countdown, true, true, true); 
	}

    public void ReturnFromShop()
    {
        NGUITools.SetActive(shopBoostsControls, false);
        NGUITools.SetActive(shopStoreControls, false);

        if (returnToBeforeLevelStart)
            ShowBeforeLevelStart();
        else
            ShowBeforeLevelEnd();
    }

	public void ShowBeforeLevelEnd() {
        ResourcePanelManager.instance.ShowMilk(false);
        MissionProgressBar.instance.ShowProgressBar();
	    SetPauseButtonVisibility(false);
        ShowPopup(beforeLevelEnd, true, true);
	}

	public void ShowLevelEnd() {
        NGUITools.SetActive(resources, false);
        MissionProgressBar.instance.HideProgressBar();
        ShowPopup(levelEnd, false, true);
	}

	public void ShowMagicBox() {
        MissionProgressBar.instance.HideProgressBar();
        ActiveBoosters.instance.HideActiveBoosters();
        Boosters.OffAllBoosters();
        GameAttribute.gameAttribute.MysteryBoxUI = true;
        NGUITools.SetActive(resources, false);
        ShowPopup(magicBox, false, false, true);

        // Camera tweens are cancelled before the pose is saved. This way MysteryBox stores the
        // pose of this moment, and no running tween moves the camera off the box view.
        LeanTween.cancel(Camera.main.gameObject);
        var mb = magicBox.GetComponent<MysteryBox>();
        mb.prevCameraPos = Camera.main.transform.position;
        mb.prevCameraRotation = Camera.main.transform.rotation;
        mb.prevCameraFOV = Camera.main.fieldOfView;
        Camera.main.transform.position = magicBox.transform.position + mb.cameraPos;
        Camera.main.transform.rotation = mb.cameraRotation;
	    Camera.main.fieldOfView = mb.cameraFOV;
	}
    public void ShowRateApp()
    {
        GameAttribute.gameAttribute.RateAppUI = true;
        NGUITools.SetActive(resources, false);
        MissionProgressBar.instance.HideProgressBar();
        ShowPopup(rateApp, false, true);
    }

    public void ShowMessage(string text)
    {
        messageText.GetComponent<UILabel>().text = text;
        NGUITools.SetActive(message, true);
    }

    void HideMain(bool hidePluses, bool resourcesAboveBackground)
    {
        foreach (var g in main)
        {
            NGUITools.SetActive(g, false);
        }
        ResourcePanelManager.instance.SetPlusesVisibility(!hidePluses);
        ResourcePanelManager.instance.ResourcesAboveBackground(resourcesAboveBackground);
    }

    /// <summary>
    /// Reuses or adds a TweenAlpha on go and resets it on every call to a 0-to-1 fade lasting
    /// popupDuration. Because it ignores time scale, the fade still runs while Time.timeScale is 0.
    /// </summary>
    public TweenAlpha GetOrAddTweener(GameObject go)
    {

        var tweener = NGUITools.AddMissingComponent<TweenAlpha>(go);
        tweener.ignoreTimeScale = true;
        tweener.from = 0f;
        tweener.to = 1f;
        tweener.duration = popupDuration;
        return tweener;
    }

    void HidePopup(EventDelegate.Callback OnComplete, bool toMain = false)
    {
        if (currentPopup != null)
        {
            // Kept in a local because the field is cleared at once, while the callback needs the
            // popup after the fade.
            var curPopup = currentPopup;
            currentPopup = null;

            var popupHide = new EventDelegate.Callback(delegate()
            {
                NGUITools.SetActive(curPopup, false);
                if (toMain)
                {
                    backgroundTweener.PlayReverse();
                    backgroundTweener.enabled = true;
                }
            });

            var tween = GetOrAddTweener(curPopup);
            // Both callbacks are one-shot, so they fire only for this fade and do not pile up on
            // the reused tweener. popupHide is added first, so the popup is deactivated before
            // OnComplete runs.
            EventDelegate.Add(tween.onFinished, popupHide, true);
            EventDelegate.Add(tween.onFinished, OnComplete, true);

            // Reversing and then resetting puts the tween at full alpha, so it fades from 1 down
            // to 0.
            tween.PlayReverse();
            tween.ResetToBeginning();
        }
        else
        {
            // With no popup open, OnComplete waits for the background fade when toMain is set, and
            // runs at once otherwise.
            if (toMain)
            {
                EventDelegate.Add(backgroundTweener.onFinished, OnComplete, true);
                backgroundTweener.PlayReverse();
                backgroundTweener.ResetToBeginning();
            }
            else
                OnComplete();
        }
    }

    void ShowPopup(GameObject go, bool hidePluses, bool resourcesAboveBackground, bool disableBackground = false)
    {
        if (currentPopup == null)
        {
            currentPopup = go;

            if (!disableBackground)
                backgroundTweener.PlayForward();
            else
                backgroundTweener.PlayReverse();
            backgroundTweener.enabled = true;
            NGUITools.SetActive(backgroundTweener.gameObject, true);

            var tweener = GetOrAddTweener(go);
            // The tweener stays disabled while it is rewound to alpha 0 and the popup is
            // activated. It is then enabled, so the fade starts on the frame the popup appears.
            tweener.enabled = false;
            tweener.PlayForward();
            tweener.ResetToBeginning();
            HideMain(hidePluses, resourcesAboveBackground);

            NGUITools.SetActive(go, true);
            tweener.enabled = true;
        }
        else
        {
            // The call is deferred: the open popup fades out first, then this same call runs again
            // and finds currentPopup null.
            EventDelegate.Callback onComplete =
                delegate()
                {
                    ShowPopup(go, hidePluses, resourcesAboveBackground, disableBackground);
                };

            HidePopup(onComplete);
        }
    }

    public void ShowShop()
    {
        StoreKitExternalManager.instance.CheckTime();
        var sd = beforeLevelStart.GetComponent<StartDelay>();
        // Interrupts the pre-level StartDelay so play does not begin while the shop is open.
        sd.Interrupt();
        ShowShopCall();
    }

    public void ShowShopCall()
    {

        ResourcePanelManager.instance.ShowMilk(true);
        MoneyManager.instance.UpdateLabels();
        MissionProgressBar.instance.HideProgressBar();
        NGUITools.SetActive(shopBoostsControls, false);
        NGUITools.SetActive(shopStoreControls, true);
        ShowPopup(shopStore, true, true);

        // Any store error is shown only after the shop popup has opened.
        if (StoreKitExternalManager.isError)
        {
            StoreKitExternalManager.instance.showError();
        }
    }

    public void ShowBoosts()
    {

        NGUITools.SetActive(shopBoostsControls, true);
        NGUITools.SetActive(shopStoreControls, false);
        ShowPopup(shopBoosts, false, true);
    }

    public void SetPauseButtonVisibility(bool visible)
    {
        NGUITools.SetActive(pauseBtn, visible);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The shops return to their caller, pause resumes through the countdown, and level end
            // and mystery box pass Escape to their own handlers. Any other popup ignores Escape.
            if (currentPopup == shopStore || currentPopup == shopBoosts)
            {
                ReturnFromShop();
            }
            else if (currentPopup == paused)
            {
                ShowCountDown();
            }
            else if (currentPopup == levelEnd)
            {
                levelEnd.GetComponent<LevelEnd>().BackClick();
            }
            else if (currentPopup == magicBox)
            {
                magicBox.GetComponent<MysteryBox>().OnClick();
            }
        }
    }


    public static GameplayPanelsManager instance;
}
