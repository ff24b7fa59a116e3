/*
 * Drives the end-of-level screen. Start judges pass or fail from remaining life, sets the title
 * and next-button sprites, fills the coin and distance labels, and requests the friends
 * leaderboard from FacebookCatManager. While that request runs, a coroutine animates the loading
 * label until ShowList or ReportLoadingError sets loadingFinished. SetListItem fills leaderboard
 * rows using the name and score label slots that Awake collects and hides, so Awake must run
 * first. Button handlers fade the camera and load a scene once the fade duration has passed.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class LevelEnd : MonoBehaviour
{
	/// <summary>
	/// dots cycles through 0, 1 and 2 and wraps at this value, adding up to two extra dots to the
	/// loading text.
	/// </summary>
	private const int maxDots = 3;
	public static LevelEnd instance;
	public UISprite title;
	public UIButton nextButton;
	public UILabel coins;
	public UILabel distance;
	public UILabel loading;
	public GameObject list;
	public GameObject back;
	public GameObject facebookButton;

	private bool completed;	
	private int score;
	private bool isLast;
	public float dy = -0.3f;
	
	private bool loadingFinished = false;
	private List<UILabel> names;
	private List<UILabel> scores;
	private UITexture[] avatars;
	private int dots;

	public int listItemsCount
	{
		get
		{
			return names == null ? 0 : names.Count;
		}
	}

	#region unity handling
	void Awake()
	{
		instance = this;

		NGUITools.SetActive(facebookButton, !FacebookCatManager.instance.loggedIn);

		// Parity is taken over the whole child label array, counting the loading label's position.
		// Even indexes become names and odd indexes become scores, so the two kinds must alternate
		// in the hierarchy.
		var texts = list.GetComponentsInChildren<UILabel>(true);
		names = new List<UILabel>();
		scores = new List<UILabel>();
		avatars = list.GetComponentsInChildren<UITexture>(true);

		for (int i = 0; i < texts.Length; ++i)
		{
			var l = texts[i];
			l.text = string.Empty;
			
			if (l != loading)
			{
				if (i % 2 == 0)
				{
					names.Add(l);
				}
				else
				{
					scores.Add(l);
				}
				l.enabled = false;
			}
		}
		foreach (var a in avatars)
		{
			a.mainTexture = null;
			a.enabled = false;
		}

		loading.text = string.Empty;
		loadingFinished = false;

		var m = MissionManager.Instance.Current;
		// On the first mission, until it has been completed once, the back button is hidden.
		if (m.missionIndex == 0 && !m.IsMissionCompleted)
		{
			NGUITools.SetActive(back, false);
		}
	}

	void Start()
	{
		// A run counts as completed only when life is above 0; zero or negative life takes the
		// fail branch.
		completed = GameAttribute.gameAttribute.life > 0f;		// failed if dead

		isLast = MissionManager.Instance.missions.Count - 1 == MissionManager.Instance.Current.missionIndex;

		// The cast binds before the division, so this is integer division. For example, coin 57.9
		// and distance 1234.5 give 57 + 1234 / 10 = 57 + 123 = 180.
		score = (int)GameAttribute.gameAttribute.coin + (int)GameAttribute.gameAttribute.distance / 10;

		if (completed)
		{
			Util.Log("On level completed");
			title.spriteName = "l_comp";
			if (isLast)
			{
				nextButton.normalSprite = "btn_coming_soon";
			}
			else
			{
				nextButton.normalSprite = "btn_next_level";
			}
		}
		else
		{
			title.spriteName = "l_fail";
			nextButton.normalSprite = "btn_retry";

			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add(StatisticsManager.completed, false.ToString());
			StatisticsManager.endTimedEvent(StatisticsManager.startLevel, parameters);

			// Only the fail branch credits coins in this method; the completed branch adds no
			// money here.
			MoneyManager.instance.AddMoney(false, (int)GameAttribute.gameAttribute.coin, true);
		}

		coins.text = ((int)GameAttribute.gameAttribute.coin).ToString();
		distance.text = ((int)GameAttribute.gameAttribute.distance).ToString() + Localization.Get("m");
		
		MissionProgressBar.instance.HideProgressBar();
		ActiveBoosters.instance.HideActiveBoosters();
		Boosters.OffAllBoosters();
		ListTopPlayers();
	}
	#endregion

	public void ShowList()
	{
		loadingFinished = true;
		loading.text = string.Empty;
		
		foreach (var l in names)
		{
			l.enabled = true;
		}
		
		foreach (var l in scores)
		{
			l.enabled = true;
		}

		foreach (var a in avatars)
		{
			a.enabled = true;
		}
	}

	public void SetListItem(int i, string id, string name, string score, bool doNotShowNumber = false)
	{
		// An index outside the collected label slots is ignored without any message.
		if (0 <= i && i < listItemsCount)
		{
			SetPlayerName(names[i], i, name, doNotShowNumber);
			// A printed height smaller than the label height triggers shortening. The name is
			// first cut to its first space-separated word, then to at most 10 characters followed
			// by "...".
			if (names[i].printedSize.y < names[i].localSize.y)
			{
				var list = name.Split(' ');	//get the name of the player from facebook without second name
				SetPlayerName(names[i], i, list[0], doNotShowNumber);
				if (names[i].printedSize.y < names[i].localSize.y)
				{
					SetPlayerName(names[i], i, list[0].Substring(0, Math.Min(10, list[0].Length)) + "...", doNotShowNumber);
				}
			}
			scores[i].text = score;
			{// set avatar
				// The callback writes into slot i whenever it fires, which may happen after later
				// rows have been set.
				FacebookCatManager.instance.LoadAvatar(id, (Texture2D avatar) => { avatars[i].mainTexture = avatar; });
			}
		}
	}


	private void SetPlayerName(UILabel label, int i, string name, bool doNotShowNumber)
	{
		// For example, i = 0 gives "1. name"; with doNotShowNumber set, the name gets a
		// three-space indent instead.
		label.text = doNotShowNumber ? string.Format("   {0}", name) : string.Format("{0}. {1}", i + 1, name);
	}

	public void ListTopPlayers()
	{
		if (FacebookCatManager.instance != null)
		{
			//for debug purposes
			Util.Log("Getting top friends");

			if (FacebookCatManager.instance.loggedIn)
			{
				// The coroutine starts before the request, so the animation already runs while
				// waiting. When the user is not logged in, no coroutine starts and a static
				// message is shown instead.
				StartCoroutine(LoadingProcess());
				NGUITools.SetActive(facebookButton, false);
				FacebookCatManager.instance.GetTopFriends(completed, score);
			}
			else
			{
				loading.text = Localization.Get("not_logged");
			}
		}
		else
		{
			Debug.LogError("FacebookCatManager instance is not set. Probably the game was started from gameplay scene directly");
		}
	}

	#region list loading
	public void ReportLoadingError()
	{
		loadingFinished = true;
		loading.text = Localization.Get("loading_error");
	}

	IEnumerator LoadingProcess()
	{
		string loadingText = Localization.Get("loading");

		while (!loadingFinished)
		{
			// With dots = 0 the label reads "text .  "; with dots = 2 it reads "text . . .".
			loading.text = string.Format("{0} . {1} {2}", loadingText, dots > 0 ? "." : string.Empty, dots > 1 ? "." : string.Empty);
			if (++dots >= maxDots)
			{
				dots = 0;
			}
			yield return new WaitForSeconds(0.5f);
		}
		yield return 0;
	}
	#endregion
	

	#region buttons handling
	private void ToTitle()
	{
		FloorGenerator.Instance.DestoryLevelEnd();
		SoundManager.StopMusic(3.0f);
		Application.LoadLevel("TitleScene");
	}

	private void ToGameplay()
	{
		FloorGenerator.Instance.DestoryLevelEnd();
		Application.LoadLevel("GamePlay");
	}

	public void BackClick()
	{
		GamePlayFade.instance.CameraFade();
		// Invoke looks the method up by name string, so renaming ToTitle or ToGameplay breaks
		// these calls without a compile error.
		Invoke("ToTitle", GamePlayFade.instance.fadeDuration);
	}

	public void ContinueClick()
	{
		nextButton.onClick.Clear();
		GamePlayFade.instance.CameraFade();
		if (completed)
		{
			if (isLast)
			{
				BackClick();
			}
			else
			{
				// Current is advanced before the delayed load. A failed run reloads without
				// changing the mission.
				MissionManager.Instance.Current = MissionManager.Instance.Next;
				Invoke("ToGameplay", GamePlayFade.instance.fadeDuration);
			}
		}
		else
		{
			Invoke("ToGameplay", GamePlayFade.instance.fadeDuration);
		}
	}
	#endregion

	void Update()
	{
	}
}
