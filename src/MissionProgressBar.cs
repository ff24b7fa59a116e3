/*
 * Shows in-run progress. While active, each frame takes the furthest distance the character has
 * reached past the start and divides it by the mission length. That fraction drives the bar,
 * Controller.progressInPercent and the cat icon's anchor, alongside the coin and meter labels. A
 * coroutine cycles the cat sprite once a second and idles while the game is paused. Show and Hide
 * switch the children and isActive together.
 */
using UnityEngine;
using System.Collections;
using System;

public class MissionProgressBar : MonoBehaviour
{
	public static MissionProgressBar instance = null;

	public UILabel coins;
	public UILabel meters;
	public GameObject catIcon;

	public float catMin=0;
	public float catMax;
	
	public string[] sprites;
	
	public bool isActive;

	private UIProgressBar bar;
	private UISprite cat;
	private float oldValue=0;
	private string mSuffix;
	
	void Awake()
	{
		UIProgressBar[] progressBars = GetComponentsInChildren<UIProgressBar>(true);
		if (progressBars == null || progressBars.Length < 1)
		{
			Debug.LogException(new Exception("Cannot find progress bar"));
		}
		bar = progressBars[0];

		instance = this;
		cat = catIcon.GetComponent<UISprite>();
	}

	void Start()
	{
		mSuffix = Localization.Get("m");
		StartCoroutine(runCat());
	}
	
	public void Update()
	{
		if (isActive)
		{
			float position = Controller.instace.currentPosCharacter.z - GameController.instace.posStart.z;
			// Only the maximum is kept, so moving backward never shrinks the bar or the meter
			// count.
			if (position > oldValue)
			{
				oldValue = position;
			}
			
			// For example, 330 units reached on a 660-unit mission sets 0.5 on both the bar and
			// the controller.
			bar.value = Controller.instace.progressInPercent = oldValue / MissionManager.Instance.Current.MissionLength;
			
			coins.text = ((int)GameAttribute.gameAttribute.coin).ToString();
			meters.text = Math.Round(oldValue).ToString() + mSuffix;

			// Example: value 0.5, catMax 0.2 and catMin 0 give an anchor of 0.5 * 1.2 + 0 = 0.6.
			cat.leftAnchor.relative = bar.value * (1.0f + catMax) + catMin;
		}
	}
	
	
	private IEnumerator runCat()
	{
		int i = 0;
		// With an empty sprites array the loop never runs. Otherwise i wraps back to 0 and the
		// loop does not end on its own.
		while (i < sprites.Length)
		{	// if game is paused - stop coroutine while game will not be resumed
			if (GameAttribute.gameAttribute.IsApplicationPause())
			{
				yield return 0;
			}
			else
			{
				yield return new WaitForSeconds(1.0f);
				cat.spriteName = sprites[i];
				if (i < sprites.Length - 1)
				{
					i++;
				}
				else
				{
					i = 0;
				}
			}
		}
	}
	
	public void ShowProgressBar()
	{
		NGUITools.SetActiveChildren(gameObject, true);
		isActive = true;
	}
	
	public void HideProgressBar()
	{
		NGUITools.SetActiveChildren(gameObject, false);
		isActive = false;
	}
}
