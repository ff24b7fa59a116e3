/*
 * Runs the title screen against the local server started by the base class: tests seed the server
 * as other players through ServerGet, drive the shop, sign-in and run screens, and check labels,
 * the wallet summary from Show and the logged server requests and service calls. Server and proxy
 * are static and shared by every test, so the test that stops the server starts it again on the
 * same port. NewProcess imitates a restart by clearing the store's statics and starting the host
 * again, optionally with a prefs file kept between the two starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that talk to services: store, Facebook and the friends' board, statistics, push; and their error paths.
/// </summary>
public class SocialTests : GameTest
{
	static bool Shown(string name) { return GameObject.Find(name) != null; }
	/// <summary>
	/// A path "Parent/Child" finds the active parent, then the child under it; splitting into at
	/// most two parts keeps further slashes in the child path.
	/// </summary>
	static string Text(string path)
	{
		var names = path.Split('/', 2);
		var go = GameObject.Find(names[0]).transform;
		return (names.Length > 1 ? go.Find(names[1]) : go).GetComponent<UILabel>().text;
	}

	// What a test puts on the server beside the game, as another player's device would.
	static void ServerGet(string args)
	{
		// Blocks until the reply arrives, so the data is on the server before the game asks; the
		// request goes through the default proxy set by the base class.
		using (var client = new HttpClient())
			client.GetStringAsync(ServerManager.URL + args).Wait();
	}

	// Product list and flags are statics; a new start of the process has them empty.
	static void NewProcess(string prefs)
	{
		StoreKitExternalManager.products.Clear();
		StoreKitExternalManager.isServerProducts = false;
		StoreKitExternalManager.productsDate = 0;
		StoreKitExternalManager.isError = false;
		Host.Start(prefs);
		Wait(5);
	}

	static void OpenShop()
	{
		Tap("ShopButton");
		Wait(1.5f);
	}

	/// <summary>
	/// Completing mission 0 makes Mission2 tappable; gameAttribute is checked for null because it
	/// only exists once the gameplay scene has loaded.
	/// </summary>
	static void StartRun()
	{
		MissionManager.Instance.missions[0].IsMissionCompleted = true;
		Tap("Mission2");
		WaitFor(() => GameAttribute.gameAttribute != null && GameAttribute.gameAttribute.isPlaying && Time.timeScale == 1);
		Wait(0.5f);
	}

	[Fact]
	public void StoreTakesProductsFromTheServerAndKeepsThemByDate()
	{
		var prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
		try
		{
			NewProcess(prefs);
			Assert.Contains("server: mode=getProducts locale=English", Log);
			Assert.Equal(1201, PlayerPrefs.GetInt("Store.ProductsDate"));
			Host.Execute("quit");

			// Marks where the second start's output begins so its checks ignore the first start.
			int mark = Log.Length;
			NewProcess(prefs);
			var second = Log.Substring(mark);
			Assert.Contains("server: mode=getProductsUpdateTime", second);
			// The trailing space tells a full product fetch apart from the update-time query.
			Assert.DoesNotContain("mode=getProducts ", second);
			OpenShop();
			Assert.Equal("1000 coins", Text("Coin_0/Name"));
			Assert.Equal("10 milk", Text("Milk_3/Name"));
		}
		finally
		{
			File.Delete(prefs);
		}
	}

	[Fact]
	public void MilkThroughBillingIsRefusedUnpaidAndAddedWhenPaid()
	{
		OpenShop();
		Tap("Milk_3");
		// The first tap is not approved, so the message shows and milk stays at the starter 10.
		Assert.Equal("Purchase of milk_10 was not paid", Text("MessageText"));
		Assert.Equal(10, MoneyManager.instance.milk);

		GoogleIAB.ApproveNextPurchase();
		Tap("Milk_3");
		Assert.Equal(Localization.Get("Store.Message.SuccessfulPurchase") + "10 milk", Text("MessageText"));
		// Approved purchase adds 10 milk to the 10 held, giving 20.
		Assert.Contains("coins 100, milk 20", Show());
		Assert.Contains("GoogleIAB: consumeProduct milk_10", Log);
		Assert.Contains("logEvent milk {price=999, count=10, packId=milk_10, currency=realMoney, playerLevel=0}", Log);
	}

	[Fact]
	public void FriendsBoardAtTheLevelEndAfterSigningInThere()
	{
		ServerGet("mode=insertScore&id=100002&mission=1&score=500");
		ServerGet("mode=insertScore&id=100003&mission=1&score=0");
		StartRun();
		Wait(3);
		PoolManagerHelper.Spawn(Prefabs.Items[1].transform, Controller.instace.transform.position + new Vector3(0, 0, 3));
		WaitFor(() => Shown("GiveUpButton"));
		Wait(0.5f);
		Tap("GiveUpButton");
		WaitFor(() => Shown("LevelEndFacebook"));
		Wait(0.5f);
		Assert.Equal(Localization.Get("not_logged"), Text("Loading"));
		// Score is the run's coins plus a tenth of the distance, using integer division.
		int score = (int)GameAttribute.gameAttribute.coin + (int)GameAttribute.gameAttribute.distance / 10;
		Tap("LevelEndFacebook");
		Wait(1);
		Assert.False(Shown("LevelEndFacebook"));
		Assert.Contains("server: mode=insertScore id=100001 mission=1 score=" + score, Log);
		// The board is sorted by score, highest first, and the Loading label empties once it has
		// loaded.
		Assert.Equal(new[] { "1. Anna Petrova", "500", "2. Player One", score.ToString(), "3. Boris Ivanov", "0", "" },
			new[] { "Name1", "Score1", "Name2", "Score2", "Name3", "Score3", "Loading" }.Select(Text));
	}

	[Fact]
	public void SigningInFromSettingsSyncsAvatarsMaxLevelAndResources()
	{
		ServerGet("mode=insertScore&id=100002&mission=2&score=10");
		ServerGet("mode=insertScore&id=100001&mission=1&score=1");
		ServerGet("mode=insertResources&id=100001&coins=5000&milk=50&upgrade_jump=3&upgrade_magnet=0&upgrade_coins=0&upgrade_speed=0");
		Tap("SettingsButton");
		Wait(0.5f);
		Tap("FacebookButton");
		Wait(1);
		Assert.False(Shown("FacebookButton"));
		Assert.Contains("AvatarFrame3 [avatar_frame]", Show());
		Assert.DoesNotContain("AvatarFrame1 [avatar_frame]", Show());
		Assert.Contains("Mission2 [mission_easy]", Show());
		Assert.Contains("Mission3 [mission_current]", Show());
		// Signing in replaces the wallet and jump level with the values stored on the server.
		Assert.Contains("coins 5000, milk 50", Show());
		Assert.Equal(3, Upgrades.GetBonusLevel(Upgrades.Bonuses.JUMP));

		Host.Execute("key escape");
		Wait(0.5f);
		OpenShop();
		Tap("Coin_0");
		// The 1000-coin pack costs 5 milk, so 5000 + 1000 = 6000 coins and 50 - 5 = 45 milk are
		// sent back.
		Assert.Contains("server: mode=insertResources id=100001 coins=6000 milk=45 upgrade_jump=3", Log);
	}

	[Fact]
	public void SigningInFromPauseHidesTheButtonAndRaisesTheWallet()
	{
		ServerGet("mode=insertResources&id=100001&coins=777&milk=33&upgrade_jump=0&upgrade_magnet=0&upgrade_coins=0&upgrade_speed=0");
		StartRun();
		Tap("PauseButton");
		Tap("PauseFacebook");
		Wait(0.5f);
		Assert.False(Shown("PauseFacebook"));
		Assert.Contains("coins 777, milk 33", Show());
	}

	[Fact]
	public void StatisticsLogSessionPurchasesAndItems()
	{
		Assert.Contains("Flurry: onStartSession", Log);
		OpenShop();
		Tap("Coin_0");
		Assert.Contains("logEvent coins {price=5, count=1000, packId=undefined, currency=milk, playerLevel=0}", Log);
		Host.Execute("key escape");
		Wait(0.5f);
		StartRun();
		PoolManagerHelper.Spawn(Prefabs.Items[7].transform, Controller.instace.transform.position + new Vector3(0, 0, 3));
		Wait(1);
		// After mission 0 is completed the player level logged is 1.
		Assert.Contains("logEvent itemApplied {missionId=1, playerLevel=1, itemType=ItemJump}", Log);
	}

	[Fact]
	public void PushTokenGoesToTheServerAtStartAndWithEachRun()
	{
		var token = Regex.Match(Log, "PUSH TOKEN: (\\w+)").Groups[1].Value;
		// The token read from the log must be the one registered with the server.
		Assert.Matches("server: mode=registerPushDevice token=" + token + " hwid=\\w+ platform=LinuxPlayer", Log);
		StartRun();
		Assert.Contains("server: mode=missionStart token=" + token, Log);
		Host.Execute("background");
		Host.Execute("foreground");
		Assert.Contains("Pushwoosh: clearLocalNotifications", Log);
	}

	[Fact]
	public void WithoutTheServerTheShopIsEmptyAndSaysSo()
	{
		// Read before stopping, so the server can come back on the same port the proxy points to.
		int port = ((WebProxy)HttpClient.DefaultProxy).Address.Port;
		server.Stop();
		try
		{
			NewProcess(null);
			OpenShop();
			Assert.Equal(Localization.Get("Store.Error.EmptyProductList"), Text("MessageText"));
			Assert.False(Shown("Coin_0"));
			Assert.Contains("PushNotificationsManager Error: " + Localization.Get("Server.ConnectionError"), Log);
		}
		finally
		{
			// Restarted in finally so later tests still reach a running server.
			server.Start(port);
		}
	}

	[Fact]
	public void ServerErrorAndUnknownPurchaseShowTheirMessages()
	{
		ServerManager.instance.GET("mode=getLeaders", true, null, StoreKitExternalManager.instance.setError);
		Wait(0.1f);
		Assert.Equal(Localization.Get("Server.Error"), Text("MessageText"));
		// The unknown mode comes back as error 1, shown through the store's error handler.
		Assert.Contains("Server Error 1: Unknown mode", Log);
		GoogleIAB.ApproveNextPurchase();
		StoreKitExternalManager.instance.purchaseProduct("milk_1000");
		Assert.Equal(Localization.Get("Store.Error.UnknownPurchase"), Text("MessageText"));
		// Even with approval, an unknown product id adds no milk.
		Assert.Equal(10, MoneyManager.instance.milk);
	}
}
