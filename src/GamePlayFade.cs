/*
 * Drives a 0-to-1 alpha fade through TweenAlpha; the finish callback clears the tween delay and
 * notifies GameplayPanelsManager.
 */
using UnityEngine;

public class GamePlayFade : MonoBehaviour {
	public static GamePlayFade instance;
	public float fadeDuration;
	private TweenAlpha tweener;
	void Awake(){
		tweener = GetComponent<TweenAlpha>();
		instance = this;
		// Because once defaults to true, AfterFade is removed after its first call.
		AddOnFinished(AfterFade);
	}
	
	public void AddOnFinished(EventDelegate.Callback onFinished, bool once = true){
		EventDelegate.Add(tweener.onFinished, onFinished, once);
	}
	
	public void CameraFade() {
		TweenAlpha ta = GetComponent<TweenAlpha>();
		ta.enabled = false;
		ta.from = 0.0f;
		ta.to = 1.0f;
		ta.duration = fadeDuration;
		ta.ResetToBeginning();
		ta.enabled = true;
	}
	
	public void AfterFade(){
		tweener.delay = 0;
	 	GameplayPanelsManager.instance.AfterInitialFade();
	}
}
