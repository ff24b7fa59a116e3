/*
 * Registers the title scene and four atlas prefabs, then builds the scene in code. It creates the
 * cameras, the store objects, an atlas whose replacement is loaded from those registered
 * resources, and the wallet. A single TitlePanelsManager holds the fields that each popup fills.
 * Buttons are wired by method name through the Button helper, which also derives a default sprite
 * from the name. Map links the mission items into a chain, and ShopItem, Toggle and Pascal are
 * small builders used by the popups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The title scene: wallet, mission map, settings, upgrade, booster and currency shops.
/// </summary>
public static class Title
{
	public static void Register()
	{
		Engine.AddScene("TitleScene", Build);
		// Each atlas is stored under "UI_Atlases/" with a single logo sprite, and the HD sizes are
		// double the SD ones. Build loads Main_EN_SD from here, so Register must run before the
		// scene is built.
		foreach (var (name, w, h) in new[] { ("Main_EN_SD", 200, 80), ("Main_EN_HD", 400, 160), ("Main_RU_SD", 240, 80), ("Main_RU_HD", 480, 160) })
			Resources.Add("UI_Atlases/" + name, Engine.Prefab(name, go => go.AddComponent<UIAtlas>().spriteList.Add(new UISpriteData { name = "logo", width = w, height = h })));
	}

	static void Build()
	{
		var top = Ui.Add<Camera>(null, "TopCamera");
		var back = Ui.Add<Camera>(null, "BackCamera");

		// Here, not in the splash: its Start asks the server for products, whose answer reaches RefreshShop, which needs TitlePanelsManager.instance.shopPack; it keeps itself (DontDestroyOnLoad) and a copy made by a later title load destroys itself.
		var storeKit = Ui.Obj("StoreKit");
		storeKit.AddComponent<StoreKitExternalManager>();
		storeKit.AddComponent<StoreKitCatEventListener>();

		var atlas = Ui.Add<UIAtlas>(null, "MainAtlas");
		// If nothing is registered under this path, the load returns null and this line fails.
		atlas.replacement = ((GameObject)Resources.Load("UI_Atlases/Main_EN_SD", typeof(GameObject))).GetComponent<UIAtlas>();
		Ui.Add<GUITexture>(null, "Sky").gameObject.AddComponent<FixRatio>();

		var wallet = Ui.Obj("Wallet");
		var resources = wallet.AddComponent<ResourcePanelManager>();
		resources.panel = wallet.AddComponent<UIPanel>();
		var money = wallet.AddComponent<MoneyManager>();
		resources.coins = Ui.Sprite(wallet, "Coins", "icn_resource_coin").gameObject;
		resources.milk = Ui.Sprite(wallet, "Milk", "icn_resource_milk").gameObject;
		money.coinLabel = Ui.Label(resources.coins, "CoinLabel");
		money.milkLabel = Ui.Label(resources.milk, "MilkLabel");

		var settingsObject = Ui.Obj("Settings");
		var settings = settingsObject.AddComponent<Settings>();
		var titleGui = settingsObject.AddComponent<TitleGUI>();
		// Localization.csv is read from the application's base directory; File.ReadAllText throws
		// if the file is not there.
		settings.loc = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localization.csv")));
		settings.doWork = true;
		settings.atlasRefs = new List<UIAtlas> { atlas };
		settings.atlasNames = new List<string> { "atlas_main" };

		var root = Ui.Obj("Title");
		var panels = root.AddComponent<TitlePanelsManager>();
		panels.fadeDuration = 1;
		panels.topCamera = top;
		panels.backCamera = back;
		panels.blur = back.gameObject.AddComponent<BlurEffect>();
		// The plus buttons are listed coins first, then milk, and both call ShowShop.
		resources.pluses = new List<GameObject> { Button(resources.coins, "CoinsPlus", panels, "ShowShop", "btn_plus").gameObject, Button(resources.milk, "MilkPlus", panels, "ShowShop", "btn_plus").gameObject };

		var fade = Ui.Sprite(root, "Fade", "black", false);
		// Both overlays start fully transparent; only their tweens raise the alpha.
		fade.alpha = 0;
		Ui.Tween(panels.fade = fade.gameObject, 0, 0.7f, 1);
		var shade = Ui.Sprite(root, "Background", "shade");
		shade.alpha = 0;
		Ui.Tween(panels.background = shade.gameObject, 0, 0.6f, 0.2f);

		var controls = panels.controls = Ui.Obj("Controls", root);
		var logo = Ui.Sprite(controls, "Logo", "logo");
		logo.atlas = atlas;
		logo.height = 80;
		// Basing the aspect on height means the width follows the sprite's proportions. A 200 by
		// 80 logo drawn 80 high is 200 wide.
		logo.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		logo.gameObject.AddComponent<LocalizeAspect>();
		Button(controls, "SettingsButton", panels, "ShowSettings");
		Button(controls, "ShopButton", panels, "ShowShop");
		Button(controls, "BoostsButton", panels, "ShowBoosts");
		Button(controls, "UpgradesButton", panels, "ShowUpgrades");
		Map(panels.map = Ui.Obj("Map", root));
		panels.mapbottom = Ui.Sprite(root, "MapBottom", "map_bottom").gameObject;

		var popup = panels.settings = Ui.Panel(root, "SettingsPopup");
		// Each toggle calls its Settings method on change and saves its state under the key
		// "Music" or "Sound".
		settings.musicEnabled = Toggle(popup, "MusicToggle", "Music", settings, "SwitchMusic");
		settings.sfxEnabled = Toggle(popup, "SoundToggle", "Sound", settings, "SwitchSound");
		Button(popup, "LanguageButton", titleGui, "ShowSettings");
		var language = titleGui.settings = Ui.Panel(popup, "LanguagePanel");
		Button(language, "EnglishButton", settings, "SetEnglish");
		Button(language, "RussianButton", settings, "SetRussian");
		Button(language, "LanguageCloseButton", titleGui, "HideSettings");
		// The button is built with no target, then its click is wired to a FacebookCatManager
		// added on the button itself.
		var facebook = Button(popup, "FacebookButton", null, null);
		Ui.Wire(facebook.onClick, facebook.gameObject.AddComponent<FacebookCatManager>(), "FaacebookSettingsHandler");
		Ui.Label(facebook.gameObject, "FacebookLabel", "Sign in");
		popup.AddComponent<SettingsPopup>().facebookButton = facebook.gameObject;
		Button(popup, "SettingsBackButton", panels, "ReturnToMain");

		popup = panels.upgrades = Ui.Panel(root, "UpgradesPopup");
		// There is one upgrade entry per enum value. Names go through Pascal, so a value such as
		// SUPER_START gives SuperStartUpgrade.
		foreach (Upgrades.Bonuses bonus in Enum.GetValues(typeof(Upgrades.Bonuses)))
		{
			var name = Pascal(bonus.ToString());
			var upgrade = Ui.Add<InitUpgradeButton>(popup, name + "Upgrade");
			upgrade.bonus = bonus;
			var buy = Button(upgrade.gameObject, name + "Buy", upgrade, "BuyUpgrade", "btn_buy");
			buy.gameObject.AddComponent<UIButtonScale>();
			Ui.Label(buy.gameObject, name + "Price");
			Ui.Sprite(upgrade.gameObject, name + "Level", "bar").gameObject.AddComponent<UIProgressBar>();
			Ui.Sprite(upgrade.gameObject, "UpgradeIcon", "icn_upgrade_" + name.ToLowerInvariant());
		}
		Button(popup, "UpgradesBackButton", panels, "ReturnToMain");

		popup = panels.shopBoosts = Ui.Panel(root, "BoostsPopup");
		// Each tuple gives the booster, its price and the flag stored in item.milk.
		foreach (var (booster, price, milk) in new[] { (Boosters.Booster.START, 80, false), (Boosters.Booster.SUPER_START, 250, false), (Boosters.Booster.DOUBLE_COINS, 4, true), (Boosters.Booster.GOLDEN_RAIN, 6, true) })
		{
			var name = Pascal(booster.ToString());
			var item = Ui.Add<InitBuyBoostButton>(popup, name + "Booster");
			item.booster = booster;
			item.price = price;
			item.count = 1;
			item.milk = milk;
			item.boosterIcon = Ui.Sprite(item.gameObject, name + "Icon", "icn_booster_" + name.ToLowerInvariant());
			item.labelCount = Ui.Label(item.gameObject, name + "Count");
			var buy = Button(item.gameObject, name + "Buy", item, "BuyBooster", "btn_buy").gameObject;
			item.labelPrice = Ui.Label(buy, name + "Price");
			item.resource = Ui.Sprite(buy, name + "Resource", null);
		}
		Button(popup, "BoostsBackButton", panels, "ReturnToMain");

		popup = panels.shopStore = Ui.Panel(root, "ShopPopup");
		popup.AddComponent<ScrollingInitHack>();
		// The shop pack is the scroll view object. The table inside it puts 10 units of vertical
		// padding between items.
		var pack = panels.shopPack = Ui.Add<UIScrollView>(popup, "ShopScroll").gameObject;
		var shop = pack.AddComponent<GenerateShop>();
		var table = Ui.Add<UITable>(pack, "ShopTable");
		table.padding = new Vector2(0, 10);
		shop.store = popup;
		shop.coin = ShopItem(table.gameObject, "CoinItem", false);
		shop.milk = ShopItem(table.gameObject, "MilkItem", true);
		Button(popup, "ShopBackButton", panels, "ReturnToMain");
		// These two tab objects switch between the shop and boosts popups.
		Button(panels.shopStoreControls = Ui.Obj("StoreTabs", root, false), "ToBoostsButton", panels, "ShowBoosts");
		Button(panels.shopBoostsControls = Ui.Obj("BoostTabs", root, false), "ToShopButton", panels, "ShowShop");

		var message = panels.message = Ui.Panel(root, "Message");
		panels.messageText = Ui.Label(message, "MessageText").gameObject;
		Button(message, "MessageOkButton", panels, "ReturnToMain");

		var stat = Ui.Add<StatGUI>(null, "Stats");
		stat.coins = Ui.Add<GUIText>(stat.gameObject, "StatCoins");
		stat.milk = Ui.Add<GUIText>(stat.gameObject, "StatMilk");
	}

	static void Map(GameObject map)
	{
		// The mission items sit in a scroll view, placed 150 units apart: 0, 150 and 300.
		var main = Ui.Add<MapMain>(Ui.Add<UIScrollView>(map, "MapScroll").gameObject, "Missions");
		main.currentSprite = "mission_current";
		main.lockedSprite = "mission_locked";
		main.difficultySprites = new[] { "mission_easy", "mission_normal", "mission_hard" };
		MapItem previous = null;
		var number = 0;
		foreach (var (name, length, chunks) in new[] { ("Tortuga", 1, 2), ("Skull Reef", 2, 2), ("Kraken Bay", 2, 3) })
		{
			number++;
			var item = Button(main.gameObject, "Mission" + number, null, null, main.lockedSprite).gameObject.AddComponent<MapItem>();
			item.transform.localPosition = new Vector3(0, 150 * (number - 1), 0);
			item.Mission = new Mission { missionName = name, chunkLength = length, numberOfChunks = chunks, prize = new[] { 100, 200, 300 }, setting = Setting.Normal };
			item.avatar = Ui.Add<UITexture>(item.gameObject, "Avatar" + number);
			Ui.Sprite(item.avatar.gameObject, "AvatarFrame" + number, "avatar_frame");
			if (previous == null)
				main.firstItem = item;
			else
				(item.PrevItem = previous).NextItem = item;
			previous = item;
		}
	}

	/// <summary>
	/// The item is built inactive. A click anywhere on the button calls Buy.
	/// </summary>
	static GameObject ShopItem(GameObject table, string name, bool milk)
	{
		var button = Button(table, name, null, null, "shop_item");
		var go = button.gameObject;
		var item = go.AddComponent<InitShopItem>();
		Ui.Wire(button.onClick, item, "Buy");
		item.milk = milk;
		item.centerLabel = Ui.Label(go, "Name");
		item.countLabel = Ui.Label(go, "Count");
		item.itemResource = Ui.Sprite(go, "Resource", null);
		item.priceLabel = Ui.Label(go, "Price");
		item.priceLabel.alignment = NGUIText.Alignment.Left;
		item.priceResource = Ui.Sprite(go, "PriceIcon", "icn_resource_milk");
		// The icon's left anchor follows the left-aligned price label, and AnchorToLabel keeps it
		// 4 units from the label.
		item.priceResource.leftAnchor.target = item.priceLabel.transform;
		var anchor = item.priceResource.gameObject.AddComponent<AnchorToLabel>();
		anchor.Label = item.priceLabel;
		anchor.Offset = 4;
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The toggle calls method on target when its value changes. UISavedOption keeps its state
	/// under key.
	/// </summary>
	static UISavedOption Toggle(GameObject parent, string name, string key, MonoBehaviour target, string method)
	{
		var go = Ui.Sprite(parent, name, "icn_" + key.ToLowerInvariant()).gameObject;
		Ui.Wire(go.AddComponent<UIToggle>().onChange, target, method);
		var saved = go.AddComponent<UISavedOption>();
		saved.keyName = key;
		return saved;
	}

	static UIButton Button(GameObject parent, string name, MonoBehaviour target, string method, string sprite = null)
	{
		// The default sprite removes every "Button" from the name and lowers the rest:
		// "SettingsButton" gives btn_settings, and "MessageOkButton" gives btn_messageok.
		return Ui.Button(parent, name, target, method, sprite ?? "btn_" + name.Replace("Button", "").ToLowerInvariant());
	}

	/// <summary>
	/// Capitalises each underscore-separated word and lowers the rest, so "DOUBLE_COINS" becomes
	/// "DoubleCoins". An empty word, from a leading, trailing or doubled underscore, throws at
	/// word[0].
	/// </summary>
	static string Pascal(string upper)
	{
		var text = string.Empty;
		foreach (var word in upper.Split('_'))
			text += word[0] + word.Substring(1).ToLowerInvariant();
		return text;
	}
}
