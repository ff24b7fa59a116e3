/*
 * Runs the splash screen. Update flips between two loading sprites while the Preload coroutine
 * warms object pools one item per frame, then loads the title scene additively. ShowFade then
 * starts the title music, waits for loading to finish, fades out every child TweenAlpha and
 * destroys the splash object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SplashController : MonoBehaviour
{
	public List<GameObject> FloorPrefabs;
	public List<GameObject> OneTimePrefabs;
	public List<SplashPreloadItem> CommonPrefabs;
	public List<SplashPreloadItem> PatternItems;
	public List<SplashPreloadItem> OtherItems;
	
	public UISprite Sprite1;
	public UISprite Sprite2;
	
	private float time;
	private bool _state = true;
	private float next = 0.1f;

	private void Start()
	{
		SwitchLoadSprite();
		StartCoroutine(Preload());
	}
	
	private void SwitchLoadSprite()
	{
		Sprite1.gameObject.SetActive(_state);
		Sprite2.gameObject.SetActive(!_state);
		_state = !_state;
	}
	
	private void Update()
	{
		time += Time.deltaTime;
		
		// Resetting to zero drops any overshoot, so each flip comes a little more than 0.1 seconds
		// after the last.
		if (time > next)
		{
			time = 0;
			SwitchLoadSprite();
		}
	}

	private IEnumerator Preload()
	{
		LeanTween.init(100);
		yield return 0;

		yield return 0;
		
		foreach (var itemPrefab in FloorPrefabs)
		{
			if (itemPrefab == null)
				continue;

			// Floor prefabs get three pooled instances each, one-time prefabs one, and the other
			// lists take their own counts.
			PoolManagerHelper.Preload(itemPrefab.transform, 3);

			// Yielding after each item spreads the preload cost across frames, which keeps the
			// loading sprites animating.
			yield return new WaitForEndOfFrame();
		}
		
		yield return 0;
		
		foreach (var itemPrefab in OneTimePrefabs)
		{
			if (itemPrefab == null)
				continue;

			PoolManagerHelper.Preload(itemPrefab.transform, 1);
			
			yield return new WaitForEndOfFrame();
		}
		
		yield return 0;

		foreach (var item in CommonPrefabs)
		{
			// Null entries are skipped without yielding a frame.
			if (item == null)
				continue;

			PoolManagerHelper.Preload(item.Item, item.Count);
			
			yield return new WaitForEndOfFrame();
		}

		foreach (var item in OtherItems)
		{
			if (item == null)
				continue;

			PoolManagerHelper.Preload(item.Item, item.Count);
			
			yield return new WaitForEndOfFrame();
		}

		foreach (var item in PatternItems)
		{
			if (item == null)
				continue;

			PoolManagerHelper.Preload(item.Item, item.Count);
			
			yield return new WaitForEndOfFrame();
		}

		yield return Application.LoadLevelAdditiveAsync("TitleScene");
		
		StartCoroutine(ShowFade());
	}

	private IEnumerator ShowFade()
	{
		SoundManager.PlayConnection("TitleScene", false, 0);
		yield return 0;

		// Fades start only after scene loading has finished.
		while (Application.isLoadingLevel)
		{
			yield return 0;
		}

		var objs = GetComponentsInChildren<TweenAlpha>(true);
		foreach (var alpha in objs)
		{
			alpha.enabled = true;
			alpha.duration = 1.5f;
			alpha.delay = 1f;
			alpha.from = 1f;
			alpha.to = 0f;
			alpha.PlayForward();
		}

		// Four seconds covers the one-second delay plus the 1.5-second fade.
		Destroy(gameObject, 4f);
	}
}
