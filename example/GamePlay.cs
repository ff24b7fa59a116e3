/*
 * Registers the gameplay scene and builds it in code. Build creates the controller objects, a
 * camera that follows the cat, and the cat with its magnet field. It then builds the HUD and the
 * popup panels, wiring buttons by method name to a panel manager or controller. Most steps fill
 * fields on one shared GameplayPanelsManager, so later steps read what earlier ones set, such as
 * the pause button. BuildTrack runs last: it creates the floor generator, whose patterns are text
 * grids that Pattern, Transition and Fill turn into item types and heights for each lane.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gameplay scene: the cat, the track generator with its patterns, the camera and the HUD and popups.
/// </summary>
public static class GamePlay
{
	public static void Register()
	{
		// The scene is stored under "GamePlay", the same name the RestartBtn below is given as its
		// level name.
		Engine.AddScene("GamePlay", Build);
	}

	/// <summary>
	/// Order matters here: panels.pauseBtn is set before BuildPause and the tutorial read it, and
	/// resources exists before StartDelay takes it.
	/// </summary>
	static void Build()
	{
		Ui.Obj("GameAttribute").AddComponent<GameAttribute>();
		Ui.Obj("GameController").AddComponent<GameController>();

		var camera = Ui.Obj("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<Blur>().enabled = false;
		var follow = camera.AddComponent<CameraFollow>();
		// At the start the camera sits 6 units behind and 3 up; during play it sits 4 behind and
		// 2.5 up. Its target is set once the cat exists.
		follow.startOffset = new Vector3(0, 3, -6);
		follow.gamePlayOffset = new Vector3(0, 2.5f, -4);

		var cat = Ui.Obj("Cat");
		var box = cat.AddComponent<BoxCollider>();
		// A centre at y 0.5 with a height of 1 makes the box span y 0 to 1, so it rests on the
		// cat's origin. It is 0.8 wide and deep.
		box.center = new Vector3(0, 0.5f, 0);
		box.size = new Vector3(0.8f, 1, 0.8f);
		// A kinematic body is not moved by gravity or forces; the cat's motion has to come from
		// its own components.
		cat.AddComponent<Rigidbody>().isKinematic = true;
		var controller = cat.AddComponent<Controller>();
		follow.target = cat.transform;
		controller.magnet = Ui.Obj("Magnet", cat, false);
		var magnet = controller.magnet.AddComponent<Magnet>();
		magnet.absorbSpeed = 1.5f;
		magnet.bonusMagnetLength = 6;
		// The field spans x -2.5 to 2.5, y -0.5 to 2.5 and z -1 to 11 around the magnet object, so
		// nearly all of it lies ahead of the cat.
		var field = controller.magnet.AddComponent<BoxCollider>();
		field.size = new Vector3(5, 3, 12);
		field.center = new Vector3(0, 1, 5);

		var root = Ui.Obj("UI Root");
		var panels = Ui.Obj("GameplayPanels").AddComponent<GameplayPanelsManager>();
		var resources = Ui.Panel(root, "Resources", true);
		var resourcePanel = resources.AddComponent<ResourcePanelManager>();
		resourcePanel.panel = resources.GetComponent<UIPanel>();
		resourcePanel.milk = Ui.Obj("MilkPanel", resources);
		resourcePanel.coins = Ui.Obj("CoinPanel", resources);
		var money = Ui.Obj("Money").AddComponent<MoneyManager>();
		money.milkLabel = Ui.Label(resourcePanel.milk, "MilkLabel");
		money.coinLabel = Ui.Label(resourcePanel.coins, "CoinLabel");
		// Both plus buttons call ShowShop on the panel manager: the milk button first, then the
		// coin button.
		resourcePanel.pluses = new List<GameObject>
		{
			Ui.Button(resourcePanel.milk, "MilkPlus", panels, "ShowShop", "btn_plus").gameObject,
			Ui.Button(resourcePanel.coins, "CoinPlus", panels, "ShowShop", "btn_plus").gameObject,
		};
		panels.resources = resources;
		Ui.Label(root, "MissionId").gameObject.AddComponent<MissionIdLog>();

		var progress = Ui.Obj("MissionProgress", root);
		var missionBar = progress.AddComponent<MissionProgressBar>();
		Ui.Add<UIProgressBar>(progress, "ProgressBar");
		missionBar.coins = Ui.Label(progress, "ProgressCoins");
		missionBar.meters = Ui.Label(progress, "ProgressMeters");
		missionBar.catIcon = Ui.Sprite(progress, "ProgressCat", "cat_run_1").gameObject;
		missionBar.sprites = new[] { "cat_run_1", "cat_run_2", "cat_run_3" };
		missionBar.catMax = -0.1f;
		panels.gameplayProgress = progress;

		var bars = Ui.Obj("ProgressBars", root);
		var progressBars = bars.AddComponent<ProgressBars>();
		// Three bars named BonusBar1 to BonusBar3, each with its own Icon child sprite.
		for (int i = 1; i <= 3; i++)
			Ui.Sprite(Ui.Add<UIProgressBar>(bars, "BonusBar" + i, false).gameObject, "Icon", "icn_bonus");
		// Each sprite name is "icn_" plus the enum name in lower case, so ItemMagnet becomes
		// icn_itemmagnet. Renaming an enum value changes the sprite name that is looked up.
		foreach (var type in new[] { Item.TypeItem.ItemJump, Item.TypeItem.ItemMagnet, Item.TypeItem.ItemSprint, Item.TypeItem.ItemInvertor, Item.TypeItem.ItemMultiply })
			progressBars.bonusSprites.Add(new ProgressBars.BonusSprite { type = type, sprite = "icn_" + type.ToString().ToLowerInvariant() });
		panels.progressBars = bars;

		var boosters = Ui.Obj("ActiveBoosters", root);
		var activeBoosters = boosters.AddComponent<ActiveBoosters>();
		activeBoosters.icons = new List<UISprite>();
		// Four icons, ActiveBooster1 to ActiveBooster4, built with an empty sprite name. The list
		// matches the four booster sprite names set next.
		for (int i = 1; i <= 4; i++)
			activeBoosters.icons.Add(Ui.Sprite(boosters, "ActiveBooster" + i, "", false));
		activeBoosters.boosterSprites = new[] { "icn_start", "icn_super_start", "icn_double_coins", "icn_golden_rain" };
		panels.activeBoosters = boosters;

		panels.pauseBtn = Ui.Button(root, "PauseButton", panels, "ShowPaused").gameObject;
		panels.background = Ui.Sprite(root, "Background", "background", false).gameObject;
		Ui.Tween(panels.background, 0, 0.7f, 0.2f);

		panels.comix = Ui.Panel(root, "Comic");
		Ui.Sprite(panels.comix, "ComicPage", "comic_1");
		// ComicNext calls ShowBeforeLevelStart, so the comic page leads into the
		// before-level-start panel.
		Ui.Button(panels.comix, "ComicNext", panels, "ShowBeforeLevelStart");

		panels.beforeLevelStart = Ui.Panel(root, "BeforeLevelStart");
		var startDelay = panels.beforeLevelStart.AddComponent<StartDelay>();
		startDelay.label = Ui.Label(panels.beforeLevelStart, "StartLabel");
		startDelay.resources = resources;
		startDelay.playButton = Ui.Button(panels.beforeLevelStart, "PlayButton", startDelay, "StartPlay").gameObject;
		// The tap handler hangs under the UI root rather than under the before-level-start panel,
		// although StartDelay holds it.
		startDelay.tapHandler = Ui.Obj("TapHandler", root, false);
		Ui.Button(panels.beforeLevelStart, "BoostsButton", panels, "ShowBoosts");
		panels.difficultySelector = Ui.Obj("Difficulty", panels.beforeLevelStart);
		var selector = panels.difficultySelector.AddComponent<DifficultySelector>();
		selector.difficulties = new UIToggle[3];
		// Names come from the Difficulty enum's names, so i = 0 gives "Difficulty" plus the first
		// name and the sprite "tgl_" plus that name. Sharing group 1 makes NGUI treat the three
		// toggles as one choice, where turning one on turns the others off.
		for (int i = 0; i < 3; i++)
		{
			selector.difficulties[i] = Ui.Sprite(panels.difficultySelector, "Difficulty" + (Difficulty)i, "tgl_" + (Difficulty)i).gameObject.AddComponent<UIToggle>();
			selector.difficulties[i].group = 1;
		}

		panels.beforeLevelEnd = Ui.Panel(root, "BeforeLevelEnd");
		Ui.Button(panels.beforeLevelEnd, "ContinueButton", controller, "Continue");
		// The price text is copied once, at build time, from controller.continuePrice. A later
		// change to the field does not reach this label through this code.
		Ui.Label(panels.beforeLevelEnd, "ContinuePrice", controller.continuePrice.ToString());
		Ui.Button(panels.beforeLevelEnd, "GiveUpButton", panels, "ShowLevelEnd");

		// These builders read panels.pauseBtn, which must already be set above.
		BuildLevelEnd(root, panels);
		BuildPause(root, panels);
		BuildMagicBox(root, panels);

		panels.rateApp = Ui.Panel(root, "RateApp");
		var rate = panels.rateApp.AddComponent<RateThisApp>();
		Ui.Label(panels.rateApp, "RateText", "Do you like the game?");
		Ui.Button(panels.rateApp, "RateYes", rate, "YesButton");
		Ui.Button(panels.rateApp, "RateNo", rate, "NoButton");
		Ui.Button(panels.rateApp, "RateLater", rate, "LaterButton");

		BuildShop(root, panels);

		panels.message = Ui.Panel(root, "Message");
		panels.messageText = Ui.Label(panels.message, "MessageText").gameObject;

		panels.fade = Ui.Sprite(root, "Fade", "black").gameObject;
		Ui.Tween(panels.fade, 1, 0, 1, true);
		// The fade sprite carries a tween from 1 to 0 and a GamePlayFade with a duration of 1,
		// both on the same object.
		panels.fade.AddComponent<GamePlayFade>().fadeDuration = 1;

		var tutorial = Ui.Obj("Tutorial", root, false).AddComponent<TutorialGUI>();
		tutorial.arrow = Ui.Sprite(tutorial.gameObject, "Arrow", "arrow");
		tutorial.label = Ui.Label(tutorial.gameObject, "TutorialLabel");
		tutorial.pauseBtn = panels.pauseBtn.GetComponent<UIButton>();

		var gui = Ui.Obj("GamePlayGUI").AddComponent<GamePlayGUI>();
		gui.coins = Ui.Add<GUIText>(gui.gameObject, "Coins");
		gui.distance = Ui.Add<GUIText>(gui.gameObject, "Distance");
		// RestartBtn gets this scene's registered name, and ExitBtn gets "TitleScene", the name
		// Title registers.
		foreach (var nav in new[] { "RestartBtn", "ExitBtn" })
		{
			var button = Ui.Add<NavButton>(gui.gameObject, nav);
			button.levelName = nav == "RestartBtn" ? "GamePlay" : "TitleScene";
			button.gameObject.AddComponent<GUITexture>();
			button.gameObject.AddComponent<BoxCollider>();
		}
		Ui.Obj("PauseMenu", gui.gameObject);
		Ui.Obj("BuyCoins", gui.gameObject);

		BuildTrack();
	}

	/// <summary>
	/// Fills the level end panel. The Friends list gets three Name, Score and Avatar children in
	/// that order, repeated for 1 to 3, and then one Loading label after them.
	/// </summary>
	static void BuildLevelEnd(GameObject root, GameplayPanelsManager panels)
	{
		panels.levelEnd = Ui.Panel(root, "LevelEnd");
		var end = panels.levelEnd.AddComponent<LevelEnd>();
		end.title = Ui.Sprite(panels.levelEnd, "LevelTitle", "");
		end.nextButton = Ui.Button(panels.levelEnd, "NextButton", end, "ContinueClick");
		end.coins = Ui.Label(panels.levelEnd, "LevelCoins");
		end.distance = Ui.Label(panels.levelEnd, "LevelDistance");
		end.back = Ui.Button(panels.levelEnd, "BackButton", end, "BackClick").gameObject;
		end.facebookButton = FacebookButton(panels.levelEnd, "LevelEndFacebook", "FaacebookLevelEndHandler");
		// The board alternates name and score labels, as LevelEnd reads them
		end.list = Ui.Obj("Friends", panels.levelEnd);
		for (int i = 1; i <= 3; i++)
		{
			Ui.Label(end.list, "Name" + i);
			Ui.Label(end.list, "Score" + i);
			Ui.Add<UITexture>(end.list, "Avatar" + i);
		}
		end.loading = Ui.Label(end.list, "Loading");
	}

	/// <summary>
	/// Turns a sprite into a button whose click calls the named handler on a FacebookCatManager
	/// added to that same object, so each button made here has its own manager instance.
	/// </summary>
	static GameObject FacebookButton(GameObject parent, string name, string handler)
	{
		var button = Ui.Sprite(parent, name, "btn_facebook").gameObject;
		Ui.Wire(button.AddComponent<UIButton>().onClick, button.AddComponent<FacebookCatManager>(), handler);
		return button;
	}

	static void BuildPause(GameObject root, GameplayPanelsManager panels)
	{
		panels.paused = Ui.Panel(root, "Paused");
		var paused = panels.paused.AddComponent<PausedManager>();
		paused.pauseButton = panels.pauseBtn;
		paused.home = Ui.Button(panels.paused, "HomeButton", paused, "HomeClickHandler").GetComponent<UISprite>();
		Ui.Button(panels.paused, "ResumeButton", panels, "ShowCountDown");
		paused.facebookButton = FacebookButton(panels.paused, "PauseFacebook", "FaacebookPauseHandler");

		// The countdown panel is held by both the panel manager and PausedManager. ResumeButton
		// reaches it through ShowCountDown.
		panels.countdown = paused.countDownPanel = Ui.Panel(root, "Countdown");
		var countdown = panels.countdown.AddComponent<PauseCountdown>();
		// PausedManager and PauseCountdown share the same pause button object from the HUD.
		countdown.pauseButton = panels.pauseBtn;
		countdown.label = Ui.Label(panels.countdown, "CountdownLabel");
		countdown.startInLabel = Ui.Label(panels.countdown, "StartInLabel");
	}

	static void BuildMagicBox(GameObject root, GameplayPanelsManager panels)
	{
		panels.magicBox = Ui.Panel(root, "MagicBox");
		// The panel is placed 50 units below the origin.
		panels.magicBox.transform.position = new Vector3(0, -50, 0);
		var generator = panels.magicBox.AddComponent<MagicBoxGenerator>();
		var box = panels.magicBox.AddComponent<MysteryBox>();
		box.magicBoxPref = Ui.Obj("Chest", panels.magicBox);
		Ui.Add<Animation>(box.magicBoxPref, "Lid");
		box.label = Ui.Label(panels.magicBox, "BonusLabel").gameObject;
		box.label.SetActive(false);
		// The chances sum to 100 (40 + 20 + 4 × 10). Each entry also names the localisation text
		// key shown for that prize.
		var bonuses = new[]
		{
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.Coin, count = 500, chance = 40, text = "box_coins" },
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.Milk, count = 3, chance = 20, text = "box_milk" },
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.Start, count = 1, chance = 10, text = "box_start" },
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.SuperStart, count = 1, chance = 10, text = "box_super_start" },
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.DoubleCoins, count = 1, chance = 10, text = "box_double_coins" },
			new MagicBoxGenerator.BonusChance { type = MagicBoxGenerator.MagicBoxBonus.GoldenRain, count = 1, chance = 10, text = "box_golden_rain" },
		};
		foreach (var bonus in bonuses)
		{
			generator.bonuses.Add(bonus);
			// Types up to Milk take the BoxPrizes entry at their enum value minus one; every later
			// type shares entry 2, the booster model. Reordering the enum or BoxPrizes changes
			// which model a prize shows.
			var model = Prefabs.BoxPrizes[bonus.type <= MagicBoxGenerator.MagicBoxBonus.Milk ? (int)bonus.type - 1 : 2];
			box.animations.Add(new MysteryBox.BonusAnimation { type = bonus.type, gameobject = model, endPosition = 0.5f, endScale = 1, startScale = 0.2f });
		}
	}

	static void BuildShop(GameObject root, GameplayPanelsManager panels)
	{
		panels.shopStore = Ui.Panel(root, "Shop");
		panels.shopStore.AddComponent<ScrollingInitHack>();
		// The table sits inside a scroll view, and the scroll view sits inside the shop panel.
		var table = Ui.Add<UITable>(Ui.Add<UIScrollView>(panels.shopStore, "ShopScroll").gameObject, "ShopTable").gameObject;
		var shop = Ui.Obj("ShopPack", panels.shopStore).AddComponent<GenerateShop>();
		shop.store = panels.shopStore;
		shop.milk = ShopItem(table, "MilkItem", true);
		shop.coin = ShopItem(table, "CoinItem", false);
		panels.shopPack = shop.gameObject;
		panels.shopStoreControls = Ui.Obj("ShopControls", root, false);
		Ui.Button(panels.shopStoreControls, "ShopBack", panels, "ReturnFromShop");

		panels.shopBoosts = Ui.Panel(root, "Boosts");
		// Only the START booster is offered in the gameplay boosts panel: 1 for a price of 500.
		var buy = Ui.Obj("BoostStart", panels.shopBoosts).AddComponent<InitBuyBoostButton>();
		buy.price = 500;
		buy.count = 1;
		buy.booster = Boosters.Booster.START;
		buy.labelPrice = Ui.Label(buy.gameObject, "BoostStartPrice");
		buy.labelCount = Ui.Label(buy.gameObject, "BoostStartCount");
		buy.boosterIcon = Ui.Sprite(buy.gameObject, "BoostStartIcon", "icn_start");
		buy.resource = Ui.Sprite(buy.gameObject, "BoostStartResource", "");
		Ui.Button(buy.gameObject, "BuyBoostStart", buy, "BuyBooster");
		panels.shopBoostsControls = Ui.Obj("BoostsControls", root, false);
		Ui.Button(panels.shopBoostsControls, "BoostsBack", panels, "ReturnFromShop");
	}

	/// <summary>
	/// Both gameplay shop items start with icn_resource_milk as their price sprite. The milk flag
	/// is what tells them apart.
	/// </summary>
	static GameObject ShopItem(GameObject table, string name, bool milk)
	{
		var go = Ui.Obj(name, table, false);
		var item = go.AddComponent<InitShopItem>();
		item.milk = milk;
		item.priceLabel = Ui.Label(go, name + "Price");
		item.countLabel = Ui.Label(go, name + "Count");
		item.centerLabel = Ui.Label(go, name + "Text");
		item.itemResource = Ui.Sprite(go, name + "Resource", "");
		item.priceResource = Ui.Sprite(go, name + "PriceResource", "icn_resource_milk");
		Ui.Button(go, "Buy" + name, item, "Buy");
		return go;
	}

	static void BuildTrack()
	{
		var go = Ui.Obj("FloorGenerator");
		var settings = go.AddComponent<SettingManager>();
		// This has a single setting, Normal, which is also the setting all three missions in
		// Title's map use.
		settings.items = new List<SettingItem>
		{
			new SettingItem
			{
				setting = Setting.Normal,
				itemsPrefabs = Prefabs.Items,
				decorationsPrefabs = Prefabs.Decorations,
				cloudsPrefabs = Prefabs.Clouds,
				sideDecorationsPrefabs = Prefabs.SideDecorations,
				floorPrefab = Prefabs.Floor,
				transitionPrefab = Prefabs.Transition,
				levelEndPrefab = Prefabs.LevelEnd,
				prizePrefab = Prefabs.Prize,
				prizePosition = new Vector3(0, 0, 10),
				fogColor = new Color(0.6f, 0.8f, 1f),
				fogDensity = 0.01f,
				obstaclesMaterial = Prefabs.obstacles,
				obstaclesShadowMaterial = Prefabs.obstaclesShadow,
			},
		};
		var bonuses = go.AddComponent<BonusGenerator>();
		// These are parallel arrays: chances[i] belongs to types[i]. The loop is bounded by
		// types.Length, so both arrays must stay the same length. The values sum to 100.
		float[] chances = { 40, 20, 10, 10, 10, 5, 5 };
		var types = new[] { Item.TypeItem.Null, Item.TypeItem.ItemMagnet, Item.TypeItem.ItemJump, Item.TypeItem.ItemSprint, Item.TypeItem.ItemMultiply, Item.TypeItem.ItemInvertor, Item.TypeItem.MagicBox };
		for (int i = 0; i < types.Length; i++)
			bonuses.bonuses.Add(new BonusGenerator.BonusChance { type = types[i], chance = chances[i] });

		var floors = go.AddComponent<FloorGenerator>();
		floors.settings = settings;
		// Easy patterns keep the middle lane free of obstacles; the harder ones need swipes.
		floors._patterns = new List<ItemPattern>
		{
			Pattern(0, "coins", "..c..", "..c..", "..c..", "0...0", "c.c.c", "..c..", "..c..", "0.b.0", "..c..", "..c..", "c...c"),
			Pattern(4, "side_barrels", "j...j", "..c..", "..c..", "..m..", "..c..", "j...j", "..c..", "0.c.0", "..c..", "r...r"),
			Pattern(9, "bonus", "..b..", "..c..", "r.c.r", "..c..", "..c..", "j.b.j", "..c..", "..c..", "c.c.c"),
			Pattern(12, "middle_barrels", "..j..", "c...c", "c...c", "..c..", "j.c.j", "..c..", "..j.."),
			Pattern(18, "cart", "c....", "c....", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..", "..v.."),
			Pattern(25, "thin_thick", "t.t.t", ".....", "c.c.c", ".....", "..r..", "c...c"),
		};
		// A transition row fills only its items: heights already held in the lines are left
		// untouched.
		floors._transitionPatterns = new List<TransitionPattern> { Transition("bridge_coins", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..", "..c..") };
		// The tutorial's stops ask for a jump, a roll, a step right and a step left
		floors.tutorialPattern = Pattern(0, "tutorial", "..j..", "..c..", "..c..", "..c..", ".....", ".....", ".....", "..r..", "..c..", "..c..", ".....", ".....",
			"..j.c", "....c", "....c", "....c", ".....", "..c.j", "..c..", "..c..");
	}

	/// <summary>Rows from the near end of the floor; '.' empty, '0' a random decoration, letters are items.</summary>
	public static ItemPattern Pattern(int difficulty, string name, params string[] rows)
	{
		var pattern = new ItemPattern { difficulty = difficulty, name = name };
		Fill(pattern.Lines, rows, false);
		return pattern;
	}

	/// <summary>
	/// Works like Pattern but without a difficulty, and it keeps the existing heights.
	/// </summary>
	public static TransitionPattern Transition(string name, params string[] rows)
	{
		var pattern = new TransitionPattern { name = name };
		Fill(pattern.Lines, rows, true);
		return pattern;
	}

	/// <summary>
	/// Writes one row per line for each lane. Rows past the end of lines are ignored, and missing
	/// rows read as all empty.
	/// </summary>
	static void Fill(LineItem[] lines, string[] rows, bool keepHeights)
	{
		// A cell's type is its index in this string: '0' gives 0, 'c' 1, 'j' 2, 'r' 3, 'b' 4, 'm'
		// 5, 'v' 6 and 't' 7. '.' or any other character gives -1.
		const string types = "0cjrbmvt";
		for (int i = 0; i < lines.Length; i++)
			for (int lane = 0; lane < ItemPattern.LANES_COUNT; lane++)
			{
				// Every row must be at least LANES_COUNT characters long, or indexing the row
				// throws.
				char cell = i < rows.Length ? rows[i][lane] : '.';
				// The rows are reversed: with L lines, row 0 lands in lines[L - 1] and row 1 in
				// lines[L - 2].
				var info = lines[lines.Length - 1 - i][lane];
				info.Type = types.IndexOf(cell);
				if (!keepHeights)
					info.Height = cell == 'r' ? 1f : 0f;
			}
	}
}
