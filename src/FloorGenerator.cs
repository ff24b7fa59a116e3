/*
 * Builds an endless-runner track ahead of the player and clears it behind them. Floor pieces are
 * spawned in chunks, with a transition piece between chunks. Each piece queues its pattern's item
 * lines in itemsToGenerate, and a separate coroutine turns that queue into five-lane rows at
 * currentItemsPosition. WaitForPlayerInit must be called after Start to launch the spawn and
 * cleanup coroutines. After the last chunk a level end and a prize chest are placed, and
 * CheckMissionComplete pays the rewards. RegeneratePatterns rebuilds the items ahead of a death
 * point from the floors still tracked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class FloorGenerator : MonoBehaviour
{
	/// <summary>
	/// With ITEM_OFFSET 1.5625, a 32-line floor pattern spans 32 * 1.5625 = 50 units, which matches
	/// this length.
	/// </summary>
	public const float FLOOR_LENGTH = 50.0f;
	/// <summary>
	/// A 19-line transition pattern spans 19 * 1.5625 = 29.6875 units, just under this length.
	/// </summary>
	public const float TRANSITION_LENGTH = 30.0f;

	/// <summary>
	/// Lane k (0..4) is placed at x = (k - 2) * 0.7, giving -1.4, -0.7, 0, 0.7 and 1.4.
	/// </summary>
	public const float LANE_WIDTH = 0.7f;
	public const float ITEM_OFFSET = 1.5625f;

	/// <summary>
	/// Lookahead along z: floors and item lines keep being produced while their cursor is less than
	/// this far ahead of the cat.
	/// </summary>
	public float distanceToGenerate = 100.0f;
	public float distanceToDestroy = 10.0f;
	public float itemsDestroyDelay = 1.0f;
	/// <summary>
	/// Number of item lines (8 * 1.5625 = 12.5 units) past the death point where regenerated items
	/// start. DestroyFloor also uses it to keep floors longer.
	/// </summary>
	public int skipOnDeath = 8;
	/// <summary>
	/// Next z where a floor or transition is spawned. It starts at one floor length because the
	/// starter platform occupies the first piece.
	/// </summary>
	float currentFloorPosition = FLOOR_LENGTH;
	/// <summary>
	/// Next z where an item line is placed. Each GenerateLine call advances it by ITEM_OFFSET.
	/// </summary>
	float currentItemsPosition = FLOOR_LENGTH;
	Transform cat = null;
	/// <summary>
	/// Tracked floor pieces in spawn order. DestroyFloor only ever inspects index 0, so the oldest
	/// piece must stay first.
	/// </summary>
	List<FloorItem> floorItems;
	/// <summary>
	/// Chunks finished so far. floorPart counts floors spawned inside the current chunk.
	/// </summary>
	int chunksCounter = 0;
	int floorPart = 0;
	/// <summary>
	/// Every spawned item, cloud and decoration that DestroyItems and DestroyAllItems may despawn.
	/// </summary>
	List<Transform> items;
	/// <summary>
	/// Queue of pattern lines waiting to be turned into items, filled by GenerateFloor and drained
	/// from the front by GenerateItems.
	/// </summary>
	List<LineItem> itemsToGenerate;
	Transform starterPlatform;
	Vector3 prizePos = Vector3.zero;

	public int itemPreloadCount = 10;

	public SettingManager settings;

	[HideInInspector]
	public SettingItem currentSetting;

	GameObject coinPrefab;

	public int missionIndexCoefLow = 1;
	public float difficultyCoefLow = 1.0f;
	public int multiplierLow = 10;
	public float offsetLow = 0.0f;

	public int missionIndexCoefHigh = 1;
	public float difficultyCoefHigh = 1.0f;
	public int multiplierHigh = 10;
	public float offsetHigh = 1.0f;

	/// <summary>
	/// Number of pattern lines to drop when a pattern is replayed partway through. It is reset to 0
	/// after each use.
	/// </summary>
	int skip = 0;

	public float DecorationGenerationProbability = 7.0f;
	public float CloudGenerationProbability = 10.0f;
	public float CloudGenerationRate = 0.1f; // каждые N секунд запускается генератор облаков
	public float CloudGenerationDistance = 60.0f;

	public float SideDecorationProbability = 0.3f;
	public float SideDecorationRate = 0.1f; // каждые N секунд запускается генератор декораций
	public float SideDecorationDistance = 50.0f;

	[HideInInspector]
	public bool initComplete = false;

	bool levelEndGenerated = false;
	float levelEndPosition;

	[HideInInspector]
	public bool missionComplete = false;

	[HideInInspector]
	public bool levelEndReached = false;

	bool firstItemGenerated = false;

	public List<ItemPattern> _patterns;
	public List<TransitionPattern> _transitionPatterns;
	public ItemPattern tutorialPattern;

	[HideInInspector]
	public bool isTutorial = false;
	bool tutorialPatternGenerated = false;

	List<ItemPattern> missionPatterns; // то, что нам выдалось при инициализировании уровня (отфильтровано по сложности предмета)
	List<TransitionPattern> missionTransitionPatterns; // паттерны переходов

	public int canRepeatPatternAfter = 3;
	/// <summary>
	/// Indices into missionPatterns picked recently, oldest first, so GetRandomPattern can avoid
	/// repeating them.
	/// </summary>
	List<int> prevPatterns;
	int prevTransitionPattern = -1;

	const int BOX_DOUBLE_SIX = 26;

	int totalFloors = 0;

	private GameObject prize;
	private Transform levelEnd;
	private BonusGenerator bonusGenerator;
	private PoolManagerHelper poolManager;

	public int ReplaceBonusesOn = 3;

	int prevDecoration = -1;
	
    void Awake()
    {
        // The most recent Awake wins, so the static accessor points at the last instance created.
        _instance = this;
    }

	private static FloorGenerator _instance;
	public static FloorGenerator Instance
	{
		get
		{
			return _instance;
		}
	}

	public Transform CurrentFloorTransform
	{
		get { return currentSetting.floorPrefab.transform; }
	}
	public Transform CurrentTransitionTransform
	{
		get
		{
			if(currentSetting.transitionPrefab != null)
			{
				return currentSetting.transitionPrefab.transform;
			}
			return null;
		}
	}
	public Transform CurrentEndTransform
	{
		get { return currentSetting.levelEndPrefab.transform; }
	}
	
	void Start ()
	{
		// Uses the first setting item whose setting equals the current mission's setting. If none
		// match, currentSetting is left as it was.
		foreach(SettingItem settingItem in settings.items)
		{
			if(settingItem.setting == MissionManager.Instance.Current.setting)
			{
				currentSetting = settingItem;
				break;
			}
		}

		floorItems = new List<FloorItem>();
		items = new List<Transform>();
		itemsToGenerate = new List<LineItem>();
		missionComplete = false;
		levelEndReached = false;
		levelEndGenerated = false;
		levelEndPosition = 0;
		isTutorial = false;
		tutorialPatternGenerated = false;
		firstItemGenerated = false;

		bonusGenerator = gameObject.GetComponent<BonusGenerator>();

		// coinPrefab becomes the first prefab with an Item component of type Coin. Bonus handling
		// in GenerateItem falls back to it.
		foreach(GameObject obj in currentSetting.itemsPrefabs)
		{
			if(obj != null)
			{
				if (obj.GetComponent<Item>() == null)
				{
					continue;
				}
				if(obj.GetComponent<Item>().typeItem == Item.TypeItem.Coin)
				{
					coinPrefab = obj;
					break;
				}
			}
		}
		if(_patterns == null)
		{
			_patterns = new List<ItemPattern>();
		}
		if(_transitionPatterns == null)
		{
			_transitionPatterns = new List<TransitionPattern>();
		}
		prevPatterns = new List<int>();
		prevTransitionPattern = -1;

		// Must run before GenerateStarterPlatform and the generators, since GetRandomPattern reads
		// missionPatterns.
		GetMatchingPatterns();
	
		GenerateStarterPlatform ();

		initComplete = true;

		// Total floors in the level, e.g. 4 chunks of 5 floors gives 20. GenerateItem compares it
		// with the current floor number.
		totalFloors = MissionManager.Instance.Current.numberOfChunks *  MissionManager.Instance.Current.chunkLength;

		RenderSettings.fogColor = currentSetting.fogColor;
		RenderSettings.fogDensity = currentSetting.fogDensity;
		RenderSettings.skybox = currentSetting.skyboxMaterial;
		Camera.main.backgroundColor = currentSetting.fogColor;

	}

	public void GetMatchingPatterns()
	{	
		// Difficulty window for pattern selection. With the default coefficients, missionIndex 2
		// and difficulty value 1: min = 2 + (1 + 0) * 10 = 12 and max = 2 + (1 + 1) * 10 = 22.
		float minDif = MissionManager.Instance.Current.missionIndex * missionIndexCoefLow + ((int)MissionManager.Instance.Current.missionDifficulty * difficultyCoefLow + offsetLow) * multiplierLow;
		float maxDif = MissionManager.Instance.Current.missionIndex * missionIndexCoefHigh + ((int)MissionManager.Instance.Current.missionDifficulty * difficultyCoefHigh + offsetHigh) * multiplierHigh;
		// Bounds are inclusive, and the list is rebuilt on every call. Transition patterns are not
		// filtered.
		missionPatterns = _patterns.Where(p => p.difficulty >= minDif && p.difficulty <= maxDif).ToList();
		missionTransitionPatterns = _transitionPatterns;
		if ((missionPatterns == null) || (missionPatterns.Count == 0))
		{
			Debug.LogError(string.Format("No patterns for mission [{0}] ar matching by difficulty {1}", MissionManager.Instance.Current.missionName, MissionManager.Instance.Current.missionDifficulty));
		}
	}

    private ItemPattern GetRandomPattern()
    {
		if ((missionPatterns == null) || (missionPatterns.Count == 0))
		{
			Debug.LogError ("ERROR: No mission patterns found for mission [" + MissionManager.Instance.Current.missionName + "]!");
		}
		// The no-repeat history length shrinks with a small pool. With 3 or fewer patterns it
		// drops to 1, so only an immediate repeat is avoided, and with 1 pattern it drops to 0.
		int checkRepeatLen = canRepeatPatternAfter;
		if (missionPatterns != null)
		{
			if (missionPatterns.Count <= canRepeatPatternAfter)
				checkRepeatLen = 1;
			if (missionPatterns.Count <= 1)
				checkRepeatLen = 0;
		}
        // Random.Range with int arguments excludes the upper bound, so the index is always
        // 0..Count-1.
        int patternIndex = UnityEngine.Random.Range(0, missionPatterns.Count);
		if (missionPatterns.Count > checkRepeatLen)
		{
			// Rerolls until the index is outside the history, then appends it and trims the
			// oldest. With 5 patterns and history length 3, each pick differs from the previous
			// three.
			while (prevPatterns.Contains(patternIndex))
				patternIndex = UnityEngine.Random.Range(0, missionPatterns.Count);
			prevPatterns.Add(patternIndex);
			if (prevPatterns.Count > checkRepeatLen)
				prevPatterns.RemoveAt(0);
		}
		return missionPatterns[patternIndex];
    }

	TransitionPattern GetRandomTransitionPattern()
	{
		if ((missionTransitionPatterns != null) && (missionTransitionPatterns.Count > 0))
		{
			int transitionPatternIndex = UnityEngine.Random.Range(0, missionTransitionPatterns.Count);
			// With more than one transition pattern, the previous index is rerolled away. With a
			// single pattern it is reused and prevTransitionPattern is left alone.
			if (missionTransitionPatterns.Count > 1)
			{
				while (transitionPatternIndex == prevTransitionPattern)
					transitionPatternIndex = UnityEngine.Random.Range(0, missionTransitionPatterns.Count);
				prevTransitionPattern = transitionPatternIndex;
			}
			return missionTransitionPatterns[transitionPatternIndex];
		}
        // Returned when no transition patterns are configured, so callers always get an object.
        return new TransitionPattern();
	}

	/// <summary>
	/// Entry point from the player setup. It stores the transform that every distance check
	/// measures against.
	/// </summary>
	public void WaitForPlayerInit(Transform player)
	{
		cat = player;
		StartCoroutine (WaitForStart());
	}

	IEnumerator WaitForStart()
	{
		// Polls once per frame until play begins, then starts all six generation and cleanup loops
		// together.
		while (!GameAttribute.gameAttribute.isPlaying)
		{				
			yield return 0;
		}
		StartCoroutine (GenerateFloor ());
		StartCoroutine (GenerateItems ());
		StartCoroutine (GenerateClouds());
		StartCoroutine (GenerateSideDecorations ());
		StartCoroutine (DestroyFloor ());
		StartCoroutine (DestroyItems ());
	}
	
	
	public void CheckForTransition()
	{
		// Only the oldest tracked floor is examined, and the cat is raised 2.6 units when it is a
		// transition.
		if(!floorItems [0].Transition)
			return;
		cat.Translate(new Vector3 (0.0f, 2.6f, 0.0f)); 
	}
	
	void GenerateStarterPlatform()
	{
		// The starter piece is spawned at z 0 and tracked like any other floor, so DestroyFloor
		// and RegeneratePatterns treat it the same way.
		starterPlatform = PoolManagerHelper.SpawnFloor(0);
		FloorItem floorItem = starterPlatform.GetComponent<FloorItem> ();	
		if (floorItem != null)
		{
			floorItems.Add (floorItem);
		}
	}
	
	IEnumerator GenerateClouds()
	{
		while(true)
		{
			// Probabilities are percentages: a roll in [0, 100) below 10 succeeds about one tick
			// in ten.
			float rnd = UnityEngine.Random.Range(0.0f, 100.0f);
			if(rnd < CloudGenerationProbability)
			{
				GameObject cloudPref = TakeRandomPrefab(currentSetting.cloudsPrefabs);
				if(cloudPref == null)
				{
					yield return new WaitForSeconds(CloudGenerationRate);
					continue;
				}
				Item i = cloudPref.GetComponent<Item>();
				// Clouds are spawned 60 units ahead of the character on the centre line. Their
				// visible offset is set through the material's _CloudPosition vector, not the
				// transform.
				Vector3 position = new Vector3(0.0f, 0.0f, Controller.instace.currentPosCharacter.z + CloudGenerationDistance);
				Transform item = PoolManagerHelper.Spawn(cloudPref.transform, position);
				MeshRenderer renderer = item.GetComponentInChildren<MeshRenderer>();
				renderer.material.SetVector("_CloudPosition", new Vector4(UnityEngine.Random.Range(i.PositionRandomMin.x, i.PositionRandomMax.x), 
																							UnityEngine.Random.Range(i.PositionRandomMin.y, i.PositionRandomMax.y), 0, 0));
				items.Add(item);
				// After a spawn the loop waits five ticks plus the normal tick, e.g. 0.5 s + 0.1 s
				// with the default rate.
				yield return new WaitForSeconds(CloudGenerationRate * 5.0f);
			}
			yield return new WaitForSeconds(CloudGenerationRate);
		}
	}

	IEnumerator GenerateSideDecorations()
	{
		while(true)
		{
			float rnd = UnityEngine.Random.Range(0.0f, 100.0f);
			if(rnd < SideDecorationProbability)
			{
				GameObject pref = TakeRandomPrefab(currentSetting.sideDecorationsPrefabs);
				if(pref == null)
				{
					yield return new WaitForSeconds(SideDecorationRate);
					continue;
				}
				Item i = pref.GetComponent<Item>();
				if(i == null)
				{
					yield return new WaitForSeconds(SideDecorationRate);
					continue;
				}
				// Side decorations get a random x in [-3.5, 3.5], so they can fall anywhere across
				// the lanes and beyond them.
				Vector3 position = new Vector3(UnityEngine.Random.Range(-3.5f, 3.5f), 0.0f, Controller.instace.currentPosCharacter.z + SideDecorationDistance);
				Transform item = PoolManagerHelper.Spawn(pref.transform, position);
				GameObject moveObj = item.gameObject.GetComponent<Item>().RandomMoveObject;
				if((moveObj != null) && i.RotationRandomPeriod != 0)
				{
					// Snaps the random yaw to multiples of the period. For example, a period of 90
					// gives Range(0, 4), so 0, 90, 180 or 270 degrees.
					float rotate = UnityEngine.Random.Range(0, (int)Mathf.Round(360.0f / i.RotationRandomPeriod)) * i.RotationRandomPeriod;
					moveObj.transform.Rotate(Vector3.up, rotate);
				}
				items.Add(item);
				yield return new WaitForSeconds(SideDecorationRate * 5.0f);
			}
			yield return new WaitForSeconds(SideDecorationRate);
		}
	}

	IEnumerator GenerateItems()
	{
		// Runs until the chunk counter reaches the chunk total. Each pass drains queued lines only
		// while the item cursor is within distanceToGenerate of the cat.
		while(chunksCounter < MissionManager.Instance.Current.numberOfChunks)
		{
			while (currentItemsPosition - cat.position.z < distanceToGenerate)
			{	
				if (itemsToGenerate.Count > 0)
				{
					// One line is placed per frame. Once the level end exists, lines at or beyond
					// it are no longer placed.
					yield return 0;
					if (levelEndGenerated)
					{
						if (currentItemsPosition >= levelEndPosition)
							break;
					}
					LineItem line = itemsToGenerate[0];
					itemsToGenerate.RemoveRange(0, 1);
					GenerateLine(line);
				}
				else
					break;
			}
			yield return new WaitForSeconds (0.1f);
		}
	}

	/// <summary>
	/// Places one row of five lanes at the current item cursor and then advances the cursor by
	/// ITEM_OFFSET. A lane type below 0 produces nothing, as GenerateItem returns early.
	/// </summary>
	void GenerateLine(LineItem line)
	{
		GenerateItem (line.items[0].Type, new Vector3 ((0 - 2) * LANE_WIDTH, line.items[0].Height, currentItemsPosition), 0);
		GenerateItem (line.items[1].Type, new Vector3 ((1 - 2) * LANE_WIDTH, line.items[1].Height, currentItemsPosition), 1);
		GenerateItem (line.items[2].Type, new Vector3 ((2 - 2) * LANE_WIDTH, line.items[2].Height, currentItemsPosition), 2);
		GenerateItem (line.items[3].Type, new Vector3 ((3 - 2) * LANE_WIDTH, line.items[3].Height, currentItemsPosition), 3);
		GenerateItem (line.items[4].Type, new Vector3 ((4 - 2) * LANE_WIDTH, line.items[4].Height, currentItemsPosition), 4);
		currentItemsPosition += ITEM_OFFSET;
	}
	
	void RegenerateItems(FloorItem floor, float startPoint = 0.0f)
	{
		Util.Log("regenerationg items at floor +" + floor.name + " with offset " + startPoint);
		// A partial replay starts at the exact death-derived point, and a full replay starts at
		// the floor's own z.
		currentItemsPosition = skip > 0 ? startPoint : floor.transform.position.z;
		int maxLines;
		if(floor.Transition)
		{
			TransitionPattern p = GetRandomTransitionPattern();
			LineItem[] lines = p.Lines;
			maxLines = 19;
			for (int i = maxLines - skip - 1; i >= 0; i--)
			{
				GenerateLine(lines[i]);
				if (levelEndGenerated)
				{
					if (currentItemsPosition >= levelEndPosition)
						break;
				}
			}
		}
		else
		{
			ItemPattern p = null;
			bool generateAgain = true;
			if (skip > 0)
			{
				while (generateAgain)
				{
					generateAgain = false;
					p = GetRandomPattern();
					// Scans the lines that will be placed, keeping i - 2 and i + 2 inside 0..31.
					// If lane 2 holds type BOX_DOUBLE_SIX and both lane 0 and lane 4 hold it
					// within two lines, another pattern is drawn.
					for (int i = 32 - skip - 3; i >= 2; i--)
					{
						if (p[i][2].Type == BOX_DOUBLE_SIX)
						{
							bool clearLeftPlace = false;
							if ((p[i][0].Type == BOX_DOUBLE_SIX) || (p[i - 1][0].Type == BOX_DOUBLE_SIX) || 
								(p[i + 1][0].Type == BOX_DOUBLE_SIX) || (p[i - 2][0].Type == BOX_DOUBLE_SIX) || 
								(p[i + 2][0].Type == BOX_DOUBLE_SIX))
								clearLeftPlace = true;
							bool clearRightPlace = false;
							if ((p[i][4].Type == BOX_DOUBLE_SIX) || (p[i - 1][4].Type == BOX_DOUBLE_SIX) ||
								(p[i + 1][4].Type == BOX_DOUBLE_SIX) || (p[i - 2][4].Type == BOX_DOUBLE_SIX) || 
								(p[i + 2][4].Type == BOX_DOUBLE_SIX))
								clearRightPlace = true;
							if (clearLeftPlace && clearRightPlace)
							{
								generateAgain = true;
								break;
							}
						}
					}
				}
			}
			else
			{
				p = GetRandomPattern();
			}
			LineItem[] lines = p.Lines;
			maxLines = 32;
			for (int i = maxLines - skip - 1; i >= 0; i--)
			{
				GenerateLine(lines[i]);
				if (levelEndGenerated)
				{
					if (currentItemsPosition >= levelEndPosition)
						break;
				}
			}
		}
		skip = 0;
	}
	
	IEnumerator GenerateFloor()
	{
		while(chunksCounter < MissionManager.Instance.Current.numberOfChunks)
		{
			// Spawns at most one piece per pass, with 0.25 s between passes, as long as the floor
			// cursor is within the lookahead.
			if(currentFloorPosition - cat.position.z < distanceToGenerate)
			{
				Transform floor = null;
				// When the chunk is full, the last chunk ends the loop and leads to
				// GenerateLevelEnd. Any other chunk advances the counter and puts a transition in
				// front of the next chunk.
				if(floorPart == MissionManager.Instance.Current.chunkLength)
				{
					if(chunksCounter == MissionManager.Instance.Current.numberOfChunks - 1)
						break;//end layer
					floorPart = 0;
					chunksCounter++;
					// Without a transition prefab the chunk still advances, but floor stays null
					// and no transition lines are queued.
					if(CurrentTransitionTransform != null)
					{
						Util.Log("generating transition at " + currentFloorPosition);
						floor = PoolManagerHelper.SpawnTransition(currentFloorPosition);
						currentFloorPosition += TRANSITION_LENGTH;
						TransitionPattern p = GetRandomTransitionPattern();
						LineItem[] lines = p.Lines;
						int last = lines.Count() - 1;
						// Lines are queued from the last index to the first, one per frame,
						// matching the order used for regular floors.
						for(int i = last; i >= 0; i--)
						{
							yield return 0;
							LineItem line = lines[i];
							itemsToGenerate.Add(line);
						}
					}
				}
				else
				{
					floor = PoolManagerHelper.SpawnFloor(currentFloorPosition);
					floorPart++;
					ItemPattern p;
					// The tutorial pattern is used once, for the first regular floor of mission
					// index 0 on Easy. All later floors use random patterns.
					if ((MissionManager.Instance.Current.missionIndex == 0) && (MissionManager.Instance.Current.missionDifficulty == Difficulty.Easy) && (!tutorialPatternGenerated))
					{
						Util.Log("isTuorial = true");
						p = tutorialPattern;
						isTutorial = true;
						tutorialPatternGenerated = true;
						if ((isTutorial) && (cat != null))
						{
							cat.gameObject.AddComponent<TutorialController>();
						}
					}
					else
					{
						p = GetRandomPattern();
					}
					
					LineItem[] lines = p.Lines;
					int last = lines.Count() - 1;
					// A non-zero skip drops the lowest-index lines from the queue. It is cleared
					// right after.
					for(int i = last; i >= skip; i--)
					{
						yield return 0;
						LineItem line = lines[i];
						itemsToGenerate.Add(line);
					}
					skip = 0;
					currentFloorPosition += FLOOR_LENGTH;
				}

				if(floor != null)
				{
					FloorItem floorItem = floor.GetComponent<FloorItem>();
					if(floorItem != null)
					{
						// The piece joins floorItems only after a frame, which keeps the list in
						// spawn order.
						yield return 0;
						floorItems.Add(floorItem);
					}
					else
					{
						Debug.LogWarning("Floor item is null");
					}
				}
				yield return new WaitForSeconds (0.25f);
			}
			else
			{
				yield return new WaitForSeconds(0.25f);
			}		
		}
		GenerateLevelEnd();
	}
	void GenerateLevelEnd()
	{
		// The configured prize position is treated as relative to the level end, which is placed
		// at the final floor cursor.
		prizePos = currentSetting.prizePosition;
		prizePos.z += currentFloorPosition;
		prize = (GameObject)Instantiate(currentSetting.prizePrefab, prizePos, Quaternion.identity);
		Animation prizeAnimation = prize.GetComponentInChildren<Animation>();

        levelEnd = PoolManagerHelper.Spawn(CurrentEndTransform, new Vector3(0, 0, currentFloorPosition));

		levelEndGenerated = true;
		// Storing the level end z also stops GenerateItems and RegenerateItems from placing lines
		// at or past it.
		levelEndPosition = levelEnd.position.z;

		StartCoroutine(CheckMissionComplete());
		Util.Log("level end generated at " + levelEndPosition);
	}
	IEnumerator CheckMissionComplete()
	{
		bool updated = false;
		bool wasCompleted = MissionManager.Instance.Current.IsMissionCompleted;
		// Loops each frame until the cat is within one unit of the prize z. The first time the cat
		// crosses the level end, completion is saved once and the run's coins are added.
		while (cat.position.z <= prizePos.z - 1.0f)
		{
			if (!updated)
			{
				if (cat.position.z >= levelEndPosition)
				{
					updated = true;
					NGUITools.SetActive(GameplayPanelsManager.instance.pauseBtn, false);

					MissionManager.Instance.Current.IsMissionCompleted = true;
					// TopDifficulty only ever rises: it keeps the larger of its stored value and
					// this run's difficulty.
					MissionManager.Instance.Current.TopDifficulty = (Difficulty)Math.Max((int)MissionManager.Instance.Current.TopDifficulty, (int)MissionManager.Instance.Current.missionDifficulty);
					PlayerPrefs.Save();

					var params1 = new Dictionary<string, string>();
					params1.Add(StatisticsManager.completed, true.ToString());
					StatisticsManager.endTimedEvent(StatisticsManager.startLevel, params1);

					MoneyManager.instance.AddMoney(false, (int)GameAttribute.gameAttribute.coin, true);
					MissionProgressBar.instance.Update();
				}
			}
			// Becomes true once the cat is past the final floor cursor, which is also where the
			// level end was spawned.
			if(cat.position.z >= currentFloorPosition)
			{
				levelEndReached = true;
			}
			
			yield return 0;
		}

		missionComplete = true;
		// Waits LANE_WIDTH seconds, i.e. 0.7 s, before opening the chest.
		yield return new WaitForSeconds(LANE_WIDTH);

		// The chest reward is looked up by difficulty, so the prize array must have an entry for
		// every difficulty value used.
		int coinChestPrize = MissionManager.Instance.Current.prize[(int)MissionManager.Instance.Current.missionDifficulty];
		MoneyManager.instance.AddMoney(false, coinChestPrize, true);
		GameAttribute.gameAttribute.coin += coinChestPrize;
		MissionProgressBar.instance.Update();
		SoundManager.PlaySFX(SoundManager.Load("chest"));
		Animation chest = prize.transform.Find("model_chest").GetComponent<Animation>();
		GameObject particles = prize.transform.Find("Particle System").gameObject;
		particles.SetActive(true);
		chest.Play();
		yield return new WaitForSeconds(0.5f);
		var map = prize.transform.FindChild("map_turnaround/map_animation_handler");
		if (map != null)
		{
			// The map animation plays only when the mission was not already completed before this
			// check started.
			if (!wasCompleted)
			{
				map.gameObject.SetActive(true);
				map.parent.gameObject.SetActive(true);
				Animation mapAnim = map.gameObject.GetComponent<Animation>();
				mapAnim.Play();
			}
	
		}
		
		// Ends every coroutine on this component, including the spawn and cleanup loops started by
		// WaitForStart or RegeneratePatterns.
		StopAllCoroutines();
	}

	GameObject GetBonusPrefab(Item.TypeItem bonusType)
	{
		// Returns the first prefab whose Item type matches, or null when none matches. Null
		// entries are skipped, and entries without an Item are skipped with a warning.
		return currentSetting.itemsPrefabs.Find(x =>
		{
			if (x == null)
			{
				return false;
			}
			Item item = x.GetComponent<Item>();
			if (item == null)
			{
				Debug.LogWarning("Warning! Item null" + x.name);
				return false;
			}
			return item.typeItem == bonusType;
		});
	}

	bool IsRunnableLine(int lineNum)
	{
		// Lanes 1 and 3 are never given random decorations. Only lanes 0, 2 and 4 can receive
		// them.
		return ((lineNum != 1) && (lineNum != 3));
	}

	GameObject GenerateRandomDecorationOrCloud(int lineNum)
	{
		float rnd = UnityEngine.Random.Range(0.0f, 100.0f);
		// DecorationGenerationProbability is a percentage per empty lane slot, e.g. 7.0 gives
		// roughly a 7% chance.
		if ((rnd < DecorationGenerationProbability) && IsRunnableLine(lineNum))
		{
			return TakeRandomPrefab(currentSetting.decorationsPrefabs);
		}
		return null;
	}

	GameObject TakeRandomPrefab(List<GameObject> prefabs)
	{
		int count = prefabs.Count;
		if(count > 0)
		{ 
			int rand = UnityEngine.Random.Range(0, count);
			if(count > 1)
			{
				// prevDecoration is shared by clouds, side decorations and lane decorations, so
				// the index avoided may come from a different list.
				while(rand == prevDecoration)
				{
					rand = UnityEngine.Random.Range(0, count);
				}
			}
			prevDecoration = rand;
			return prefabs[rand];
		}
		return null;
	}
	
	void GenerateItem(int type, Vector3 position, int lineNum)
	{
		// Lane type codes: negative means empty, 0 means a random decoration, and n > 0 selects
		// itemsPrefabs[n - 1].
		if(type < 0)
			return;
		
		if (type > currentSetting.itemsPrefabs.Count)
		{
			Debug.LogWarning("Вера! Нет такого типа " + type);
			return;
		}

		// Zero-based floor index across the level, e.g. chunk 2 with chunkLength 5 and floorPart 3
		// gives 13.
		int floorNumber = chunksCounter * MissionManager.Instance.Current.chunkLength + floorPart;

		// item below stays the original prefab's Item, so the later type checks use that type even
		// after obj is swapped.
		GameObject obj = type > 0 ? currentSetting.itemsPrefabs[type - 1] : GenerateRandomDecorationOrCloud(lineNum);
		if(obj == null)
			return;
		Item item = obj.GetComponent<Item>();
		if(item == null)
			return;

		#region Bonus processing

		bool generateLastBonus = false;
		Item.TypeItem bonusType = Item.TypeItem.Null;

		if (item.typeItem == Item.TypeItem.Bonus)
		{
			bonusType = bonusGenerator.GetRandomBonus();
			if (bonusType != Item.TypeItem.Null)
			{
				// Near the end, when fewer than ReplaceBonusesOn floors remain (e.g. 20 - 18 = 2 <
				// 3), non-MagicBox bonuses become coins. Other types keep the prefab chosen above.
				if ((totalFloors - floorNumber) < ReplaceBonusesOn)
				{
					if ((bonusType != Item.TypeItem.MagicBox) && (bonusType != Item.TypeItem.Null))
					{
						obj = coinPrefab;
					}
				}
				else
				{
					// Otherwise the bonus generator decides. An accepted bonus is registered after
					// spawning, and a refused one becomes a coin.
					if (bonusGenerator.CanGenerateBonus(bonusType))
					{
						obj = GetBonusPrefab(bonusType);
						generateLastBonus = true;
						if (bonusType == Item.TypeItem.MagicBox)
							GameController.instace.isMagicBoxGenerated = true;
					}
					else
					{
						obj = coinPrefab;
					}
				}
			}
			else
			{
				return;
			}
		}

		if (item.typeItem == Item.TypeItem.MagicBox)
		{
			// GameController's flag limits the run to a single magic box, whether it was placed
			// directly or via a bonus. Later ones become coins.
			if (GameController.instace.isMagicBoxGenerated)
			{
				obj = coinPrefab;
			}
			else
			{
				GameController.instace.isMagicBoxGenerated = true;
			}
		}
		// Power-up items placed directly in a pattern are also swapped for coins near the end of
		// the level.
		if ((totalFloors - floorNumber) < ReplaceBonusesOn)
		{
			if (
				(item.typeItem == Item.TypeItem.ItemJump) ||
				(item.typeItem == Item.TypeItem.ItemMagnet) ||
				(item.typeItem == Item.TypeItem.ItemMultiply) ||
				(item.typeItem == Item.TypeItem.ItemSprint) ||
				(item.typeItem == Item.TypeItem.ItemInvertor)
				)
			{
				obj = coinPrefab;
			}
		}

		#endregion

		if(type == 0)
		{
			// Random decorations ignore the pattern's height and sit at y 0.
			position.y = 0;
		}
		
		Transform go = PoolManagerHelper.Spawn(obj.transform, position);

		ThinThickObstacle ttObstacle = go.gameObject.GetComponent<ThinThickObstacle>();
		if (ttObstacle != null)
		{
			// Even lanes (0, 2, 4) activate the thick variant and odd lanes the thin one. The
			// random offset below is applied to the matching child.
			ttObstacle.Activate(lineNum % 2 == 0);
		}

		// Only the first obstacle of the run triggers the colour change. Because sharedMaterial is
		// edited, every renderer using those materials is recoloured.
		if (item.isObstacle && !firstItemGenerated)
		{
			firstItemGenerated = true;
			ChangeShadowColor(go.gameObject);
			ChangeTintColor(go.gameObject);
		}
		GameObject moveObj = go.gameObject.GetComponent<Item>().RandomMoveObject;
		if (ttObstacle != null)
		{
			if (lineNum % 2 == 0)
			{
				moveObj = ttObstacle.thickObject;
			}
			else
			{
				moveObj = ttObstacle.thinObject;
			}
		}
		if(moveObj != null)
		{
			moveObj.transform.localPosition += new Vector3(UnityEngine.Random.Range(item.PositionRandomMin.x, item.PositionRandomMax.x), 
															UnityEngine.Random.Range(item.PositionRandomMin.y, item.PositionRandomMax.y), 
															UnityEngine.Random.Range(item.PositionRandomMin.z, item.PositionRandomMax.z));
			if(item.RotationRandomPeriod != 0)
			{
				// The same yaw snapping as for side decorations, e.g. a period of 120 gives 0, 120
				// or 240 degrees.
				float rotate = UnityEngine.Random.Range(0, (int)Mathf.Round(360.0f / item.RotationRandomPeriod)) * item.RotationRandomPeriod;
				moveObj.transform.Rotate(Vector3.up, rotate);
			}
		}
		if (generateLastBonus)
		{
			bonusGenerator.AddLastGeneratedBonus(bonusType, go);
		}

		items.Add (go);
	}

	void ChangeShadowColor(GameObject obj)
	{
		if (obj == null)
		{
			Debug.LogWarning("cannot change shadow tint color, object is null");
			return;
		}
		MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
		if ((renderers == null) || (renderers.Length == 0))
		{
			Debug.LogWarning("cannot change shadow tint color, no renderes found");
			return;
		}
		MeshRenderer shadowRenderer = null;
		for (int i = 0; i < renderers.Length; i++)
		{
			// If several renderers match the shadow material name, the last one found is used.
			if (renderers[i].sharedMaterial.name == currentSetting.obstaclesShadowMaterial.name)
			{
				shadowRenderer = renderers[i];
			}
		}
	
		if (shadowRenderer == null)
		{
			Debug.LogWarning("cannot change shadow tint color, material not found");
			return;
		}
		shadowRenderer.sharedMaterial.SetColor("_TintColor", currentSetting.shadowTintColor);
	}

	void ChangeTintColor(GameObject obj)
	{
		if (obj == null)
		{
			Debug.LogWarning("cannot change obstacles tint color, object is null");
			return;
		}
		MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
		if ((renderers == null) || (renderers.Length == 0))
		{
			Debug.LogWarning("cannot change obstacles tint color, no renderes found");
			return;
		}
		MeshRenderer renderer = null;
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i].sharedMaterial.name == currentSetting.obstaclesMaterial.name)
			{
				renderer = renderers[i];
			}
		}

		if (renderer == null)
		{
			Debug.LogWarning("cannot change obstacles tint color, material not found");
			return;
		}
		renderer.sharedMaterial.SetColor("_TintColor", currentSetting.obstaclesTintColor);
	}

	bool IsTransitionAtPoint(float point)
	{
		foreach(FloorItem f in floorItems)
		{
			float pos = f.transform.position.z;
			// Only transitions can return true. A point exactly on a transition's start or end
			// boundary counts as inside.
			float len = f.Transition ? TRANSITION_LENGTH : FLOOR_LENGTH;
			if(f.Transition)
			{
				if(pos <= point && point <= pos + len)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first tracked piece in list order whose range contains the point. At a shared
	/// boundary the earlier-listed piece wins. Returns null when nothing covers the point.
	/// </summary>
	FloorItem FloorAtPoint(float point)
	{
		Util.Log("FloorAtPoint " + point);
		Util.Log("floorItems count = " + floorItems.Count);
		foreach(FloorItem f in floorItems)
		{
			Util.Log("floor = " + f + " " + f.name);
			float pos = f.transform.position.z;
			if(f.Transition)
			{
				if(pos <= point && point <= pos + TRANSITION_LENGTH)
				{
					return f;
				}
			}
			else
			{
				if(pos <= point && point <= pos + FLOOR_LENGTH)
				{
					return f;
				}
			}
		}
		return null;
	}

	public void DestroyAllItems()
	{
		// Despawns without delay and empties the list. BonusGenerator is not told about the
		// removed items here.
		foreach(Transform item in items)
		{
			PoolManagerHelper.Despawn(item);
		}
		items.Clear();
	}
	
	/// <summary>
	/// Restarts generation after a death. It stops all coroutines, empties the line queue, replays
	/// patterns from a point skipOnDeath lines past the death, then restarts the loops.
	/// </summary>
	public void RegeneratePatterns(float deathPoint)
	{
		Util.Log("death = " + deathPoint);
		StopAllCoroutines();

		itemsToGenerate.Clear();
		// With the default skipOnDeath of 8, start = deathPoint + 12.5.
		float start = deathPoint + ITEM_OFFSET * skipOnDeath;
		Util.Log("need to start generation from " + start);

		if(IsTransitionAtPoint(start))
		{
			Util.Log("this is transition at " + start);
			FloorItem floor = FloorAtPoint(start);
			if(floor != null)
			{
				float offset = start - floor.transform.position.z;
				Util.Log("offest = " + offset);
				// Converts the offset into whole transition lines, e.g. 15 units gives (int)(15 *
				// 19 / 30) = 9.
				int patternOffset = (int)(offset * 19 / TRANSITION_LENGTH);
				Util.Log("patternOffset = " + patternOffset);

				List<FloorItem> sorted = new List<FloorItem>();
				sorted.AddRange(floorItems);
				// Pieces are replayed in ascending z so the item cursor moves forward. Pieces
				// entirely before the start point are skipped.
				sorted.Sort((FloorItem t1, FloorItem t2) => t1.transform.position.z.CompareTo(t2.transform.position.z));

				foreach(FloorItem f in sorted)
				{
					float pos = f.transform.position.z;
					if(pos <= start && pos + TRANSITION_LENGTH > start)
					{
						skip = patternOffset;
						RegenerateItems(f, start);
					}
					else if(pos > start)
					{
						skip = 0;
						RegenerateItems(f);
					}
				}
			}
		}
		else
		{
			Util.Log("this is floor at " + start);
			FloorItem floor = FloorAtPoint(start);
			if(floor != null)
			{
				float offset = start - floor.transform.position.z;
				Util.Log("offest = " + offset);
				// Converts the offset into whole floor lines, e.g. 20 units gives (int)(20 * 32 /
				// 50) = 12.
				int patternOffset = (int)(offset * 32 / FLOOR_LENGTH);
				Util.Log("patternOffset = " + patternOffset);

				List<FloorItem> sorted = new List<FloorItem>();
				sorted.AddRange(floorItems);
				sorted.Sort((FloorItem t1, FloorItem t2) => t1.transform.position.z.CompareTo(t2.transform.position.z));

				foreach(FloorItem f in sorted)
				{
					float pos = f.transform.position.z;
					if(f.Transition)
					{
						if(pos <= start && pos + TRANSITION_LENGTH > start)
						{
							skip = patternOffset;
							RegenerateItems(f, start);
						}
						else if(pos > start)
						{
							skip = 0;
							RegenerateItems(f);
						}
					}
					else
					{
						if(pos <= start && pos + FLOOR_LENGTH > start)
						{
							skip = patternOffset;
							RegenerateItems(f, start);
						}
						else if(pos > start)
						{
							skip = 0;
							RegenerateItems(f);
						}
					}
				}
			}
		}
		skip = 0;

		// Points the item cursor at the far end of the last tracked piece, using its type to
		// choose the 30 or 50 length.
		float maxZ = 0.0f;
		foreach(FloorItem f in floorItems)
		{
			float pos = f.transform.position.z;
			if(pos > maxZ)
			{
				maxZ = pos;
			}
		}
		if(IsTransitionAtPoint(maxZ + 0.1f))
		{
			currentItemsPosition = maxZ + TRANSITION_LENGTH;
			Util.Log("transition at maxpos, adding 30");
		}
		else
		{
			currentItemsPosition = maxZ + FLOOR_LENGTH;
			Util.Log("floor at maxpos, adding 50");
		}
		if (!levelEndGenerated)
		{
			StartCoroutine(GenerateFloor());
			StartCoroutine(GenerateItems());
		}
		else
		{
			// With the level end already placed, no further floors or items are produced. Only the
			// completion check is restarted.
			currentItemsPosition = levelEndPosition;
			currentFloorPosition = levelEndPosition;
			StartCoroutine(CheckMissionComplete());
		}
		StartCoroutine(GenerateClouds());
		StartCoroutine(GenerateSideDecorations());
		StartCoroutine(DestroyFloor());
		StartCoroutine(DestroyItems());
	}
	
	IEnumerator DestroyFloor()
	{
		// With the defaults this is 50 + 8 * 50 / 32 = 62.5: a floor is kept until the cat is that
		// far past its start.
		float skipLen = FLOOR_LENGTH + skipOnDeath * FLOOR_LENGTH / 32;
		while(true)
		{
			if(floorItems.Count > 0)
			{
				FloorItem floor = floorItems[0];
				if(floor == null)
				{
					// Destroyed entries are dropped and the next one is checked immediately,
					// without waiting.
					floorItems.RemoveAt(0);
					continue;
				}
				if(cat == null || cat.position.z - floor.transform.position.z > skipLen)
				{
					floorItems.Remove(floor);
					PoolManagerHelper.Despawn(floor.transform);
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	IEnumerator DestroyItems()
	{
		while(true)
		{	
			if(items.Count > 0)
			{
				int i = 0;
				while(i < items.Count)
				{
					Transform item = items[i];
					// Only active items 6 or more units behind the cat are removed. They are
					// unregistered from the bonus generator and despawned after itemsDestroyDelay
					// seconds.
					if(item.gameObject.activeInHierarchy && cat.position.z >= item.position.z + 6.0f)
					{
						items.Remove(item);
						bonusGenerator.RemoveBonus(item);
						PoolManagerHelper.Despawn(item, itemsDestroyDelay);
					}
					else
					{
						// The index only advances when nothing was removed, because Remove shifts
						// the later items down.
						i++;
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	public void DestoryLevelEnd()
	{
		if (prize != null)
    	{
			Destroy(prize);
		}
		if (levelEnd != null)
		{
			PoolManagerHelper.Despawn(levelEnd);
		}

        foreach (Transform item in items)
        {
            PoolManagerHelper.Despawn(item);
        }

        foreach (FloorItem item in floorItems)
        {
            PoolManagerHelper.Despawn(item.transform);
        }

        if (starterPlatform != null)
        {
            PoolManagerHelper.Despawn(starterPlatform);
        }

        // Clearing this flag lets a later GenerateFloor or RegeneratePatterns run build a new
        // level end.
        levelEndGenerated = false;

	}

}
