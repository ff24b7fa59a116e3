/*
 * Pause-screen singleton. Awake hides the Facebook button when the player is logged in. It also
 * makes the home button a retry button when the current mission is index 0 and not yet completed.
 * Each enable blurs the camera, sets the pause flag, freezes time and resets input. The home
 * button fades the screen, then destroys the level end and runs ToTitle. ToTitle banks the coins,
 * restores time and logs the level as interrupted. It then loads either GamePlay or TitleScene.
 */
using UnityEngine;

public class PausedManager : MonoBehaviour
{
    public static PausedManager instance;

	public GameObject countDownPanel;

	public GameObject pauseButton;
	
	public GameObject facebookButton;

	public UISprite home;

	private Blur cameraBlur;

	private bool retryInsteadOfHome;
	
	void Awake ()
	{
		instance = this;
		NGUITools.SetActive(facebookButton, !FacebookCatManager.instance.loggedIn);
		retryInsteadOfHome = (MissionManager.Instance.Current.missionIndex == 0 && !MissionManager.Instance.Current.IsMissionCompleted);
		home.spriteName = retryInsteadOfHome ? "btn_retry" : "btn_home";
		cameraBlur = Camera.main.GetComponent<Blur>();
	}
	
	void OnEnable() {
		cameraBlur.enabled = true;
		cameraBlur.downsample = 0;
		cameraBlur.blurSize = 3.0f;
		cameraBlur.blurIterations = 1;
		GameAttribute.gameAttribute.pause = true;
		Time.timeScale = 0;
		Controller.instace.ResetInput();

	}
	
	void OnDisable() {
	}

	public void HomeClickHandler() {
		var fadeScript = GamePlayFade.instance;
		// Handlers run in the order added, so the level end is destroyed before ToTitle loads a
		// scene.
		fadeScript.AddOnFinished(FloorGenerator.Instance.DestoryLevelEnd, true);
		fadeScript.AddOnFinished(ToTitle, true);
		fadeScript.CameraFade();
	}

	private void ToTitle() {
		MoneyManager.instance.AddMoney(false, (int)GameAttribute.gameAttribute.coin, true);

        GameAttribute.gameAttribute.pause = false;
        // Time.timeScale lasts across scene loads, so the 0 set in OnEnable must be undone here.
        Time.timeScale = 1;

		var statisticParams = new System.Collections.Generic.Dictionary<string, string>();
		statisticParams.Add(StatisticsManager.completed, bool.FalseString);
		statisticParams.Add(StatisticsManager.interrupted, bool.TrueString);
		StatisticsManager.endTimedEvent(StatisticsManager.startLevel, statisticParams);
		SoundManager.StopMusic(3);
        Application.LoadLevel(retryInsteadOfHome ? "GamePlay" : "TitleScene");
	}

	public void HideFacebookButton() {
		NGUITools.SetActive(facebookButton, false);
		// The handler unsubscribes itself, so it runs once per subscription.
		FacebookManager.sessionOpenedEvent -= HideFacebookButton;
	}
}
