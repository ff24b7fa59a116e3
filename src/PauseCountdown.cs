/*
 * Resumes play after a pause. On enable it counts down from delayBeforeStart in delayStep steps of
 * real time. Alongside the count it tweens the camera blur from 3 to 0 over 0.5 s and the time
 * scale from 0 to 1 over 3 s. It then shows the localized go text for 0.5 s, forces the time scale
 * to 1 and shows the gameplay panel. If the app is paused, every coroutine and both tweens are
 * cancelled by their stored ids, and the pause panel is shown again.
 */
using UnityEngine;
using System.Collections;

public class PauseCountdown : MonoBehaviour {
	
	public GameObject pauseButton;

	public int delayBeforeStart = 3;
	
	public int delayStep = 1;
	
	public string goText = "GO";
	
	public UILabel label;

	public UILabel startInLabel;

	private int current;

	private Blur cameraBlur;

	private int blurTweenId = -1;

	private int timeScaleTweenId = -1;
	
	void Start () {
		cameraBlur = Camera.main.GetComponent<Blur>();
	}
	
	void OnEnable() {
		current = delayBeforeStart;		
		StartCoroutine(Countdown());

		blurTweenId = LeanTween.value(Camera.main.gameObject, UpdateCameraBlur, 3f, 0f, 0.5f)
			                   .setEase(LeanTweenType.linear).setUseEstimatedTime(true).uniqueId;

        GameAttribute.gameAttribute.pause = false;
		timeScaleTweenId = LeanTween.value(Controller.instace.gameObject, UpdateTimeScale, 0f, 1f, 3f)
							       .setEase(LeanTweenType.linear).setUseEstimatedTime(true).uniqueId;
	}

	void UpdateTimeScale(float scale) {
		Time.timeScale = scale;
	}

	void UpdateCameraBlur(float blur) {
		cameraBlur.blurSize = blur;
		// 0 is the tween's final value, so the blur switches off only at the end.
		if (blur == 0) {
			cameraBlur.enabled = false;
		}
	}
	
	System.Collections.IEnumerator Countdown() {
		float start = Time.realtimeSinceStartup;
		while (current > 0) {
			label.text = current.ToString();
			
			// The wait polls real time because the time scale starts at 0, and scaled waits would
			// stall. With 3 and 1, the label shows 3, 2 and 1, about one second apart.
			while (Time.realtimeSinceStartup < start + delayStep) {
				yield return 0;
			}
			start = Time.realtimeSinceStartup;
			current -= delayStep;
		}
		cameraBlur.enabled = false;

		StartCoroutine(Go());
	}
	
	System.Collections.IEnumerator Go() {
		label.text = Localization.Get("go_text");

		float start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + 0.5f) {
			yield return 0;
		}
		
		// This sets the time scale outright, in case the 3 s tween has not finished.
		Time.timeScale = 1f;
		GameplayPanelsManager.instance.ShowGamePlay();
	}

	void OnApplicationPause(bool pause) {
		if(pause) {
			StopAllCoroutines();
			LeanTween.cancel(Camera.main.gameObject, blurTweenId);
			LeanTween.cancel(Controller.instace.gameObject, timeScaleTweenId);
			GameplayPanelsManager.instance.ShowPaused();
		}
	}
}
