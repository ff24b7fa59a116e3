/*
 * Plays the gameplay scene end to end from the title map: each test taps a mission, can swap the
 * floor generator's patterns for a test layout, then swipes the cat, spawns items just ahead of it
 * and checks HUD widgets, wallet, mission state and the captured log. The helpers read static
 * singletons (MissionManager.Instance, FloorGenerator.Instance, Controller.instace,
 * GameAttribute.gameAttribute), so those used during a run only make sense once a gameplay scene
 * has loaded. Tests mark the earlier missions completed before tapping a later one, in line with
 * the availability rule RulesTests checks. All waiting is in game frames stepped by the base
 * class, and the tutorial and pause freeze play by setting timeScale to 0.
 */
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

/// <summary>
/// The gameplay scene's jobs, played from the title screen's map.
/// </summary>
public class GameplayTests : GameTest
{
	/// <summary>
	/// Evaluated on each use, so it follows the controller of whichever gameplay scene is loaded
	/// now, including after a restart or retry.
	/// </summary>
	static Transform Cat { get { return Controller.instace.transform; } }
	/// <summary>
	/// Per-run counters such as coin, life, distance and isPlaying, read fresh for the same reason
	/// as Cat.
	/// </summary>
	static GameAttribute Run { get { return GameAttribute.gameAttribute; } }
	/// <summary>
	/// GameObject.Find only returns active objects, so a hidden popup counts as not shown.
	/// </summary>
	static bool Shown(string name) { return GameObject.Find(name) != null; }

	// A popup is there to tap once its scripts have started, a moment after it shows.
	static void Open(string name)
	{
		WaitFor(() => Shown(name));
		Wait(0.5f);
	}

	/// <summary>
	/// Marks the first count missions done; a count larger than the mission list throws on the
	/// index.
	/// </summary>
	static void CompleteMissions(int count)
	{
		for (int i = 0; i < count; i++)
			MissionManager.Instance.missions[i].IsMissionCompleted = true;
	}

	/// <summary>Taps the mission on the map; with rows, every floor of the run is laid out from them.</summary>
	static void StartMission(int index, params string[] rows)
	{
		// Walks the map's chain of items from the first one, so index 2 taps the third item; Tap
		// finds it by its object name.
		var item = MapMain.instance.firstItem;
		for (int i = 0; i < index; i++)
			item = item.NextItem;
		Tap(item.name);
		AwaitGamePlay(index, rows);
	}

	// Waits for a new gameplay scene and lays out its track before the generator starts.
	static void AwaitGamePlay(int index, params string[] rows)
	{
		// Kept so the wait cannot accept the generator of the scene that was already running, as
		// after a retry or the next mission.
		var old = FloorGenerator.Instance;
		WaitFor(() => FloorGenerator.Instance != null && !ReferenceEquals(FloorGenerator.Instance, old));
		// With no rows the mission keeps its own patterns.
		if (rows.Length == 0)
			return;
		var floors = FloorGenerator.Instance;
		// Copies ten apart keep a pattern inside the difficulty window checked in RulesTests; for
		// example mission 1 on Normal takes 11..21, which holds both the 11 and 21 copies.
		floors._patterns = new List<ItemPattern> { GamePlay.Pattern(index, "test", rows), GamePlay.Pattern(index + 10, "test", rows), GamePlay.Pattern(index + 20, "test", rows) };
		floors._transitionPatterns = new List<TransitionPattern> { GamePlay.Transition("test") };
	}

	/// <summary>
	/// Waits past the start countdown or tutorial freeze, so swipes and spawns land on a moving
	/// cat.
	/// </summary>
	static void StartPlaying(int index, params string[] rows)
	{
		StartMission(index, rows);
		WaitFor(() => Run.isPlaying && Time.timeScale == 1);
	}

	/// <summary>
	/// The tutorial freezes time at each step until the swipe it asks for; the half-second after
	/// each swipe lets the move play before looking for the next freeze.
	/// </summary>
	static void PlayTutorial()
	{
		Open("ComicNext");
		Tap("ComicNext");
		foreach (var swipe in new[] { "up", "down", "right", "left" })
		{
			WaitFor(() => Time.timeScale == 0);
			Host.Swipe(swipe);
			Wait(0.5f);
		}
	}

	/// <summary>
	/// Item types are 1-based into Prefabs.Items, so type 1 uses Items[0]; the item is placed at
	/// ground height on lane x, ahead units in front of the cat.
	/// </summary>
	static Transform Spawn(int type, float ahead, float x = 0)
	{
		return PoolManagerHelper.Spawn(Prefabs.Items[type - 1].transform, new Vector3(x, 0, Cat.position.z + ahead));
	}

	/// <summary>
	/// A type 2 item in the cat's lane ends the run, which the continue popup confirms.
	/// </summary>
	static void Die()
	{
		Spawn(2, 3);
		WaitFor(() => Shown("ContinueButton"));
	}

	[Fact]
	public void TutorialStopsAtEachStepUntilTheShownSwipe()
	{
		StartMission(0);
		Open("ComicNext");
		Tap("ComicNext");
		WaitFor(() => Time.timeScale == 0);
		Assert.Equal(Localization.Get("swipe"), Find<UILabel>("TutorialLabel").text);
		Assert.True(Shown("Arrow"));
		// A swipe other than the one shown must leave time frozen; the next "up" must resume it
		// and lift the cat.
		Host.Swipe("left");
		Wait(1);
		Assert.Equal(0, Time.timeScale);
		Host.Swipe("up");
		Wait(0.2f);
		Assert.True(Cat.position.y > 0);
		foreach (var swipe in new[] { "down", "right", "left" })
		{
			WaitFor(() => Time.timeScale == 0);
			Host.Swipe(swipe);
			Wait(0.5f);
		}
		// After the last step the label reads ready_go, input is unblocked, and the tutorial
		// component removes itself from the cat.
		WaitFor(() => Find<UILabel>("TutorialLabel").text == Localization.Get("ready_go"));
		Assert.False(Controller.instace.blockInput);
		WaitFor(() => Cat.GetComponent<TutorialController>() == null);
		Assert.Equal(1, Run.life);
	}

	[Fact]
	public void WonMissionEndsAtTheChestSavedDoneWithCoinsBankedOnce()
	{
		StartMission(0);
		PlayTutorial();
		// On the first win the rate prompt comes before the level end screen and must be
		// dismissed.
		Open("RateLater");
		Tap("RateLater");
		Open("NextButton");
		Assert.Contains("generating transition at 100", Log);
		Assert.Contains("level end generated at 180", Log);
		Assert.Equal("l_comp", Find<UISprite>("LevelTitle").spriteName);
		Assert.Equal("btn_next_level", Find<UISprite>("NextButton").spriteName);
		Assert.Equal(((int)Run.coin).ToString(), Find<UILabel>("LevelCoins").text);
		Assert.True(Run.coin > 100);
		// The wallet started with 100 starter coins, so banking the run once gives 100 plus the
		// run's coins.
		Assert.Equal(100 + (int)Run.coin, MoneyManager.instance.coin);
		Assert.True(MissionManager.Instance.missions[0].IsMissionCompleted);
		Assert.Contains("endTimedEvent startLevel {completed=True}", Log);
		Tap("NextButton");
		Open("StartLabel");
		Assert.Equal(1, MissionManager.Instance.Current.missionIndex);
	}

	[Fact]
	public void LaterMissionStartsWithPopupDifficultyCountdownAndBoosters()
	{
		// With missions 0 and 1 done, mission 1 is a replay, which the logged missionReplay=True
		// reflects.
		CompleteMissions(2);
		Boosters.AddBoosters(Boosters.Booster.START, 1);
		MissionManager.Instance.missions[1].RecentDifficulty = Difficulty.Normal;
		StartMission(1);
		Open("StartLabel");
		Assert.Equal(Difficulty.Normal, MissionManager.Instance.Current.missionDifficulty);
		Assert.True(Shown("DifficultyEasy"));
		// Tapping Hard changes RecentDifficulty at once, while the start label still counts down
		// and play has not begun.
		Tap("DifficultyHard");
		Assert.Equal(Difficulty.Hard, MissionManager.Instance.Current.RecentDifficulty);
		Assert.StartsWith(Localization.Get("start_in2"), Find<UILabel>("StartLabel").text);
		Assert.False(Run.isPlaying);
		WaitFor(() => Run.isPlaying);
		Assert.Contains("logEvent startLevel {missionId=1, difficulty=Hard, missionReplay=True} timed", Log);
		Assert.Equal("icn_start", Find<UISprite>("ActiveBooster1").spriteName);
		// The single START booster is shown in the first booster slot and consumed, 1 down to 0.
		Assert.Equal(0, Boosters.GetBoostersCount(Boosters.Booster.START));
	}

	[Fact]
	public void SwipesCoinsMagnetAndMovingObstacleThenContinueForMilk()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		Host.Swipe("right");
		Wait(0.5f);
		// One swipe moves one lane, 1.4 units, the same offset used to spawn the off-lane coin
		// below.
		Assert.Equal(1.4f, Cat.position.x, 3);
		Host.Swipe("up");
		Wait(0.1f);
		Assert.True(Cat.position.y > 0);
		Wait(1);
		Host.Swipe("down");
		// Sliding halves the collider height to 0.5; the following left swipe brings the cat back
		// to the middle lane.
		Assert.Equal(0.5f, Cat.GetComponent<BoxCollider>().size.y);
		Host.Swipe("left");
		Spawn(1, 3);
		Wait(1);
		Assert.Equal(1, Run.coin);

		Spawn(9, 3);
		Wait(1);
		Assert.True(Shown("Magnet"));
		// This coin is one lane over, at x -1.4, so it is only collected because the magnet pulls
		// it in.
		Spawn(1, 6, -1.4f);
		Wait(1);
		Assert.Equal(2, Run.coin);

		// The type 6 object moves toward the cat on its own, so its z shrinks and it reaches the
		// cat.
		var cart = Spawn(6, 25);
		float spawnedAt = cart.position.z;
		Wait(1.5f);
		Assert.True(cart.position.z < spawnedAt);
		WaitFor(() => Shown("ContinueButton"));
		Assert.Equal(0, Run.life);
		Assert.False(Shown("Magnet"));
		float deathPoint = Cat.position.z;
		Tap("ContinueButton");
		// Continuing costs one milk from the 10 starter milk, leaving 9.
		Assert.Equal(9, MoneyManager.instance.milk);
		Assert.Contains("logEvent buyContinue {missionId=1, price=1}", Log);
		WaitFor(() => Shown("CountdownLabel"));
		WaitFor(() => Cat.position.z > deathPoint + 5);
		Assert.Equal(1, Run.life);
	}

	[Fact]
	public void ContinueShortOfMilkOpensTheShop()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		// Spending all 10 milk leaves nothing for the one-milk continue, so the shop opens instead
		// and the run stays dead.
		MoneyManager.instance.SpendMoney(true, 10);
		Die();
		Tap("ContinueButton");
		WaitFor(() => Shown("ShopBack"));
		Assert.Equal(0, Run.life);
	}

	[Fact]
	public void ContinueRegeneratesItemsPastTheDeathPoint()
	{
		CompleteMissions(1);
		StartPlaying(1, "c...c");
		Wait(2);
		Die();
		float deathPoint = Cat.position.z;
		Tap("ContinueButton");
		var coins = Object.FindObjectsOfType<Item>().Where(i => i.typeItem == Item.TypeItem.Coin).Select(i => i.transform.position.z).ToList();
		Assert.NotEmpty(coins);
		// After a continue no coin lies closer than skipOnDeath item slots past the death point;
		// 0.01 absorbs float error.
		Assert.True(coins.Min() >= deathPoint + FloorGenerator.ITEM_OFFSET * FloorGenerator.Instance.skipOnDeath - 0.01f);
	}

	[Fact]
	public void HudShowsProgressBonusBarCoinsAndDistance()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		Wait(3);
		float length = MissionManager.Instance.Current.MissionLength;
		// Progress is z divided by the mission length, checked to three decimals.
		Assert.Equal(Cat.position.z / length, Find<UIProgressBar>("ProgressBar").value, 3);
		Assert.Equal(((int)Run.distance).ToString(), Find<GUIText>("Distance").text);
		Assert.Equal(System.Math.Round(Cat.position.z) + Localization.Get("m"), Find<UILabel>("ProgressMeters").text);
		Spawn(1, 2);
		// Type 8 starts a jump bonus, whose bar goes away once bonusTime has run out.
		Spawn(8, 4);
		Wait(1);
		Assert.Equal("1", Find<UILabel>("ProgressCoins").text);
		var bar = Find<UIProgressBar>("BonusBar1");
		Assert.Equal("icn_itemjump", bar.transform.Find("Icon").GetComponent<UISprite>().spriteName);
		Assert.True(bar.value < 1);
		Wait(Controller.instace.bonusTime);
		Assert.False(Shown("BonusBar1"));
	}

	[Fact]
	public void UpgradesBonusesAndBoostersTakeEffectInTheRun()
	{
		CompleteMissions(1);
		// The 500 added coins cover the jump upgrade and both boosters; each key escape closes the
		// open panel.
		MoneyManager.instance.AddMoney(false, 500);
		Tap("UpgradesButton");
		Wait(0.5f);
		Tap("JumpBuy");
		Host.Execute("key escape");
		Wait(1);
		Tap("BoostsButton");
		Wait(0.5f);
		Tap("StartBuy");
		Tap("DoubleCoinsBuy");
		Host.Execute("key escape");
		StartPlaying(1, ".....");
		var cat = Controller.instace;
		float z = Cat.position.z;
		Wait(1);
		Assert.Equal("icn_itemsprint", Find<UIProgressBar>("BonusBar1").transform.Find("Icon").GetComponent<UISprite>().spriteName);
		// The START booster runs a sprint, so over one second the cat covers about sprintSpeed
		// units.
		Assert.Equal(cat.sprintSpeed, Cat.position.z - z, 0);

		Spawn(1, 2);
		Wait(0.5f);
		Assert.Equal(2, Run.coin);
		Spawn(12, 2);
		Wait(0.5f);
		Spawn(1, 2);
		Wait(0.5f);
		// Double coins makes the first coin worth 2; after type 12 the next coin adds 4, so 2 + 4
		// = 6.
		Assert.Equal(6, Run.coin);

		Spawn(8, 2);
		WaitFor(() => Shown("BonusBar3"));
		float picked = Time.time;
		float top = 0;
		Host.Swipe("up");
		// The lambda keeps the highest y seen and stops once the cat has left the ground and
		// landed again.
		WaitFor(() => (top = System.Math.Max(top, Cat.position.y)) > 0 && Cat.position.y == 0);
		// The upgraded jump must clear the plain ballistic peak, jumpSpeed squared over twice
		// gravity, by more than one unit.
		Assert.True(top > cat.jumpSpeed * cat.jumpSpeed / (2 * cat.gravity) + 1);
		WaitFor(() => !Shown("BonusBar3"));
		// With a jump upgrade the bar lasts bonusTime plus upgradeTime, checked to one decimal.
		Assert.Equal(cat.bonusTime + cat.upgradeTime, Time.time - picked, 1);
	}

	[Fact]
	public void PauseFreezesAndResumesOnRealTimeHomeBanksCoins()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		Spawn(1, 2);
		Wait(1);
		Tap("PauseButton");
		Assert.Equal(0, Time.timeScale);
		Assert.True(Camera.main.GetComponent<Blur>().enabled);
		float z = Cat.position.z;
		Wait(2);
		Assert.Equal(z, Cat.position.z);
		Tap("ResumeButton");
		WaitFor(() => Shown("CountdownLabel"));
		Assert.Equal("3", Find<UILabel>("CountdownLabel").text);
		Wait(1.1f);
		Assert.Equal("2", Find<UILabel>("CountdownLabel").text);
		// Sending the app to the background during the countdown pauses again, so the home button
		// is back.
		Host.Execute("background");
		Wait(0.5f);
		Assert.True(Shown("HomeButton"));
		Assert.Equal("btn_home", Find<UISprite>("HomeButton").spriteName);
		int coins = MoneyManager.instance.coin;
		Tap("HomeButton");
		WaitFor(() => Application.loadedLevelName == "TitleScene");
		// Going home banks the one collected coin on top of the wallet's coins.
		Assert.Equal(coins + 1, MoneyManager.GetSavedCoin());
		Assert.Contains("endTimedEvent startLevel {completed=False, interrupted=True}", Log);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void HomeOnTheFirstMissionRetries()
	{
		StartMission(0);
		PlayTutorial();
		WaitFor(() => Shown("PauseButton"));
		Tap("PauseButton");
		// On the first mission the home button shows retry and reloads the gameplay scene instead
		// of the title.
		Assert.Equal("btn_retry", Find<UISprite>("HomeButton").spriteName);
		Tap("HomeButton");
		Open("ComicNext");
		Assert.Equal("GamePlay", Application.loadedLevelName);
	}

	[Fact]
	public void FailedRunShowsRetryAndBanksCoinsOnce()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		Spawn(1, 2);
		Wait(1);
		Die();
		Tap("GiveUpButton");
		Open("NextButton");
		Assert.Equal("l_fail", Find<UISprite>("LevelTitle").spriteName);
		Assert.Equal("btn_retry", Find<UISprite>("NextButton").spriteName);
		// The one coin collected is banked: 100 plus 1 gives 101, and the retry below must not add
		// it again.
		Assert.Equal(101, MoneyManager.instance.coin);
		Assert.Contains("endTimedEvent startLevel {completed=False}", Log);
		Assert.Equal(Localization.Get("not_logged"), Find<UILabel>("Loading").text);
		Tap("NextButton");
		Open("StartLabel");
		Assert.Equal(1, MissionManager.Instance.Current.missionIndex);
		Assert.Equal(101, MoneyManager.instance.coin);
		Die();
		Tap("GiveUpButton");
		WaitFor(() => Shown("BackButton"));
		Tap("BackButton");
		WaitFor(() => Application.loadedLevelName == "TitleScene");
	}

	[Fact]
	public void MysteryBoxOpensToAWeightedBonusAndCloses()
	{
		CompleteMissions(1);
		StartPlaying(1, ".....");
		Spawn(5, 3);
		WaitFor(() => Shown("MagicBox"));
		int coins = MoneyManager.instance.coin, milk = MoneyManager.instance.milk;
		Tap("MagicBox");
		var label = Find<UILabel>("BonusLabel").text;
		// Exactly one bonus has the shown text; Single throws on none or several.
		var bonus = GameObject.Find("MagicBox").GetComponent<MagicBoxGenerator>().bonuses.Single(b => Localization.Get(b.text) == label);
		if (bonus.type == MagicBoxGenerator.MagicBoxBonus.Coin)
			Assert.Equal(coins + bonus.count, MoneyManager.instance.coin);
		else if (bonus.type == MagicBoxGenerator.MagicBoxBonus.Milk)
			Assert.Equal(milk + bonus.count, MoneyManager.instance.milk);
		else
			Assert.Equal(bonus.count, Boosters.GetBoostersCount((Boosters.Booster)(bonus.type - MagicBoxGenerator.MagicBoxBonus.Start)));
		Tap("MagicBox");
		// A second tap sets MysteryBoxUI; after a second's wait a third tap closes the box and the
		// run goes on to its end.
		Assert.True(Run.MysteryBoxUI);
		Wait(1);
		Tap("MagicBox");
		Open("RateLater");
		Tap("RateLater");
		Open("NextButton");
	}

	[Fact]
	public void RatePromptAsksUntilAnswered()
	{
		StartMission(0);
		PlayTutorial();
		Open("RateLater");
		Tap("RateLater");
		// Later stores 0 plus a date; the -5 default only shows if the key was never written.
		Assert.Equal(0, PlayerPrefs.GetInt("rateApp.isRate", -5));
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("rateApp.Date"));
		Open("NextButton");
		Tap("NextButton");
		AwaitGamePlay(1, ".....");
		// The prompt comes back during the next mission's play, hence the longer 90-second wait.
		WaitFor(() => Shown("RateYes"), 90);
		Tap("RateYes");
		Assert.Equal(1, PlayerPrefs.GetInt("rateApp.isRate"));
		Assert.Contains("OpenURL: market://details?id=com.brivodor.catpirate", Log);
		Open("NextButton");
		Tap("NextButton");
		AwaitGamePlay(2, ".....");
		WaitFor(() => Shown("NextButton"), 90);
		Assert.False(Shown("RateApp"));
	}

	[Fact]
	public void GameplayFadesInThenNavButtonsRestartAndExit()
	{
		CompleteMissions(1);
		StartMission(1);
		Assert.Equal(1, Find<UISprite>("Fade").alpha);
		Open("StartLabel");
		Assert.Equal(0, Find<UISprite>("Fade").alpha);
		WaitFor(() => Run.isPlaying);
		Tap("RestartBtn");
		Assert.False(Run.isPlaying);
		Open("StartLabel");
		Tap("ExitBtn");
		WaitFor(() => Application.loadedLevelName == "TitleScene");
	}

	[Fact]
	public void OneMagicBoxPerRun()
	{
		CompleteMissions(1);
		StartPlaying(1, "m.m.m", ".....", "m...m");
		var boxes = new HashSet<Item>();
		while (!FloorGenerator.Instance.missionComplete)
		{
			// Polled into a set across the whole run, so a box seen in several polls counts once.
			boxes.UnionWith(Object.FindObjectsOfType<Item>().Where(i => i.typeItem == Item.TypeItem.MagicBox));
			Wait(0.5f);
		}
		Assert.Single(boxes);
	}

	[Fact]
	public void LastFloorsTurnBonusesToCoins()
	{
		CompleteMissions(2);
		StartMission(2, "b...b", ".....", ".....", "b...b");
		var bonuses = FloorGenerator.Instance.GetComponent<BonusGenerator>().bonuses;
		bonuses.Clear();
		// A single magnet entry with chance 1 makes every bonus spot a magnet unless the generator
		// turns it to a coin.
		bonuses.Add(new BonusGenerator.BonusChance { type = Item.TypeItem.ItemMagnet, chance = 1 });
		var magnets = new List<float>();
		var coins = new List<float>();
		while (!FloorGenerator.Instance.missionComplete)
		{
			foreach (var item in Object.FindObjectsOfType<Item>())
				(item.typeItem == Item.TypeItem.ItemMagnet ? magnets : item.typeItem == Item.TypeItem.Coin ? coins : new List<float>()).Add(item.transform.position.z);
			Wait(0.2f);
		}
		// The last three of the mission's six floors start at 230
		Assert.NotEmpty(magnets);
		Assert.True(magnets.Max() < 230);
		Assert.True(coins.Max() > 230);
	}

	[Fact]
	public void TopDifficultyOnlyRises()
	{
		// Setting the rate key to -1 keeps the rate prompt away from this run.
		PlayerPrefs.SetInt("rateApp.isRate", -1);
		CompleteMissions(2);
		MissionManager.Instance.missions[1].TopDifficulty = Difficulty.Hard;
		StartMission(0, ".....");
		Open("ComicNext");
		Tap("ComicNext");
		Open("DifficultyNormal");
		Tap("DifficultyNormal");
		Tap("PlayButton");
		WaitFor(() => Shown("BackButton"), 90);
		Wait(0.5f);
		// Finishing mission 0 on Normal raises its top difficulty to Normal.
		Assert.Equal(Difficulty.Normal, MissionManager.Instance.missions[0].TopDifficulty);
		Tap("NextButton");
		AwaitGamePlay(1, ".....");
		Open("PlayButton");
		Assert.Equal(Difficulty.Easy, MissionManager.Instance.Current.missionDifficulty);
		Tap("PlayButton");
		WaitFor(() => Shown("BackButton"), 90);
		Wait(0.5f);
		// Mission 1 is played on Easy but keeps its earlier Hard top.
		Assert.Equal(Difficulty.Hard, MissionManager.Instance.missions[1].TopDifficulty);
	}
}
