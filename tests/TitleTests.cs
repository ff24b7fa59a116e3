/*
 * Tests drive the game through the inherited Host, waiting simulated seconds with Wait, tapping
 * named objects with Tap, sending text commands such as "quit" and "key escape", and asserting on
 * the text dump returned by Show, on Log, on component values and on PlayerPrefs. The first two
 * tests start the host themselves, and the second passes a prefs file so that settings carry over
 * to a second start. The rest begin at the title without starting the host.
 */
using System;
using System.IO;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

/// <summary>
/// The splash and the title screen as a player drives them: settings, popups, map, wallet and shops.
/// </summary>
public class TitleTests : GameTest
{
	[Fact]
	public void SplashPreloadsTheFloorPoolOpensTheTitleAndFades()
	{
		// Waits add up, so the checks fall at 1.5 s, 2.7 s and 5.2 s: the title is loaded and the
		// floor pool filled, then the splash is mid-fade, then the loading view and the Splash
		// object are gone.
		Host.Start(null);
		Wait(1.5f);
		Assert.Equal("TitleScene", Application.loadedLevelName);
		Assert.Contains("SettingsButton", Show());
		Assert.NotNull(PoolManager.Pools["Floor"].transform.Find("floor003"));
		Wait(1.2f);
		Assert.InRange(Find<UISprite>("SplashScreen").alpha, 0.1f, 0.9f);
		Wait(2.5f);
		Assert.DoesNotContain("Loading", Show());
		Assert.Null(GameObject.Find("Splash"));
	}

	[Fact]
	public void SettingsKeepTheTogglesAndPickLanguageAndAtlasAtStart()
	{
		// A fresh temp path lets both starts share one prefs file without picking up any other
		// test's settings.
		var prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
		// Language and screen width are global, so they are saved here and put back in finally for
		// the tests that follow.
		var (language, width) = (Application.systemLanguage, Screen.width);
		try
		{
			Application.systemLanguage = SystemLanguage.English;
			Host.Start(prefs);
			Wait(5);
			Assert.Equal("English", Localization.language);
			Assert.Equal("Main_EN_HD", Find<UISprite>("Logo").atlas.replacement.name);
			Tap("SettingsButton");
			Tap("MusicToggle");
			Assert.Equal(0, PlayerPrefs.GetInt("Music", 1));
			Assert.True(SoundManager.IsMusicMuted());
			Host.Execute("quit");

			// Music is unmuted in-process before the second start, so the muted state checked
			// after it can only come from the saved prefs.
			SoundManager.MuteMusic(false);
			Application.systemLanguage = SystemLanguage.Russian;
			// The first run expects the HD English atlas and this run the SD Russian one, so width
			// 768 with Russian must select both the language and the lower resolution.
			Screen.width = 768;
			Host.Start(prefs);
			Wait(5);
			Assert.True(SoundManager.IsMusicMuted());
			Assert.False(SoundManager.IsSFXMuted());
			Assert.Equal("Russian", Localization.language);
			Assert.Equal("Войдите, чтобы увидеть друзей", Localization.Get("not_logged"));
			Assert.Equal("Main_RU_SD", Find<UISprite>("Logo").atlas.replacement.name);
			Tap("SettingsButton");
			Assert.Contains("MusicToggle [icn_music] (off)", Show());
			Assert.Contains("SoundToggle [icn_sound] (on)", Show());
		}
		finally
		{
			Application.systemLanguage = language;
			Screen.width = width;
			File.Delete(prefs);
		}
	}

	[Fact]
	public void PopupsOpenAndEscapeReturnsToTheMainView()
	{
		// Each pair is a popup button and an element only that popup shows. A missing
		// SettingsButton means the main view is hidden behind the popup.
		foreach (var (button, content) in new[] { ("SettingsButton", "MusicToggle"), ("ShopButton", "Coin_0"), ("BoostsButton", "StartBuy"), ("UpgradesButton", "JumpBuy") })
		{
			Tap(button);
			Wait(0.5f);
			Assert.Contains(content, Show());
			Assert.DoesNotContain("SettingsButton", Show());
			Host.Execute("key escape");
			Wait(0.5f);
			Assert.DoesNotContain(content, Show());
			Assert.Contains("SettingsButton", Show());
		}
		// A popup opened while the last one fades out stays open and is what escape closes.
		Tap("BoostsButton");
		Wait(0.5f);
		Host.Execute("key escape");
		Tap("CoinsPlus");
		Wait(0.5f);
		Assert.Contains("Coin_0", Show());
		Assert.DoesNotContain("SettingsButton", Show());
		Host.Execute("key escape");
		Wait(0.5f);
		Assert.DoesNotContain("Coin_0", Show());
	}

	[Fact]
	public void MapNumbersTheChainShowsIconsAndStartsOnlyOpenMissions()
	{
		Assert.Contains("Mission1 [mission_current]", Show());
		Assert.Contains("Mission2 [mission_locked]", Show());
		Tap("Mission2");
		Assert.Contains("Mission Skull Reef not available.", Log);

		// Completing mission 0 on Hard and reloading should give it the hard icon, make mission 1
		// current and lock mission 2. The reload must still leave exactly one store manager.
		PlayerPrefs.SetString("Mission_0_Complete", "True");
		PlayerPrefs.SetString("Mission_0_TopDifficulty", "Hard");
		Application.LoadLevel("TitleScene");
		Wait(1);
		Assert.Equal(new[] { 0, 1, 2 }, MissionManager.Instance.missions.Select(m => m.missionIndex));
		Assert.Contains("Mission1 [mission_hard]", Show());
		Assert.Contains("Mission2 [mission_current]", Show());
		Assert.Contains("Mission3 [mission_locked]", Show());
		Assert.Single(UnityEngine.Object.FindObjectsOfType<StoreKitExternalManager>());

		Tap("Mission2");
		// Loading lags the tap: the scene is still the title after 1 s and is GamePlay by 2 s.
		Wait(1);
		Assert.Equal("TitleScene", Application.loadedLevelName);
		Wait(1);
		Assert.Equal("GamePlay", Application.loadedLevelName);
		Assert.Equal("Skull Reef", MissionManager.Instance.Current.missionName);
	}

	[Fact]
	public void WalletStartsWithStarterMoneyAndKeepsWhatIsBought()
	{
		Assert.Contains("coins 100, milk 10", Show());
		Tap("ShopButton");
		Wait(0.5f);
		Tap("Coin_0");
		Tap("Coin_2");
		// Reloading the title checks that the 1100 coins and 5 milk were saved, not only shown.
		Application.LoadLevel("TitleScene");
		Wait(1);
		Assert.Contains("CoinLabel: \"1100\"", Show());
		Assert.Contains("MilkLabel: \"5\"", Show());
		Assert.Equal(1100, PlayerPrefs.GetInt("Coin"));
	}

	[Fact]
	public void UpgradesCostDoublingCoinsAndShortOpensTheShop()
	{
		// 100 starter coins plus 1400 makes 1500. Prices of 1000 and then 2000, with 0 left after
		// two buys, mean the first cost 500. The third tap is short by 2000 and opens the shop.
		MoneyManager.instance.AddMoney(false, 1400);
		Tap("UpgradesButton");
		Wait(0.5f);
		Tap("JumpBuy");
		Assert.Contains("JumpPrice: \"1000\"", Show());
		Tap("JumpBuy");
		Assert.Contains("JumpPrice: \"2000\"", Show());
		Assert.Equal(0.152f, Find<UIProgressBar>("JumpLevel").value);
		Assert.Equal(2, PlayerPrefs.GetInt("Bonus_JUMP"));
		Tap("JumpBuy");
		Wait(0.5f);
		Assert.Contains("coins 0, milk 10", Show());
		Assert.Contains("Coin_0", Show());
	}

	[Fact]
	public void BoostersAreBoughtForCoinsAndMilkAndShortOpensTheShop()
	{
		Tap("BoostsButton");
		Wait(0.5f);
		Assert.Contains("GoldenRainResource [icn_resource_milk]", Show());
		Tap("StartBuy");
		Tap("GoldenRainBuy");
		// Starting from 100 coins and 10 milk, the two boosters leave 20 coins and 4 milk. The
		// next StartBuy is short, so it opens the shop and the count stays 1.
		Assert.Contains("coins 20, milk 4", Show());
		Assert.Equal(1, PlayerPrefs.GetInt("Booster_START"));
		Assert.Equal(1, PlayerPrefs.GetInt("Booster_GOLDEN_RAIN"));
		Tap("StartBuy");
		Wait(0.5f);
		Assert.Contains("Coin_0", Show());
		Assert.Equal(1, PlayerPrefs.GetInt("Booster_START"));
	}

	[Fact]
	public void UiHelpersFollowAtlasLabelScreenAndTable()
	{
		var logo = Find<UISprite>("Logo");
		Assert.Equal(2.5f, logo.aspectRatio);
		Assert.Equal(200, logo.width);
		var sky = GameObject.Find("Sky").transform;
		// 640/1136 is about 0.5634, compared to four decimals. After quit the scale is back to 1.
		Assert.Equal(640f / 1136, sky.localScale.x, 4);

		Tap("ShopButton");
		Wait(1);
		var items = new[] { "Coin_0", "Coin_1", "Milk_3" }.Select(n => GameObject.Find(n).transform).ToArray();
		// Rows are 120 apart, so Milk_3 at -370 sits three rows below Coin_0 at -10.
		Assert.Equal(new[] { -10f, -130f, -370f }, items.Select(t => t.localPosition.y));
		Assert.Equal(new[] { 20, 36 }, items.Take(2).Select(t => t.Find("PriceIcon").GetComponent<UISprite>().leftAnchor.absolute));

		Host.Execute("quit");
		Assert.Equal(1f, sky.localScale.x, 4);
	}
}
