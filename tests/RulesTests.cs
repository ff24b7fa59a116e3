/*
 * Checks the scene-free rules straight on the game's classes: each test starts with reset prefs, a
 * reset engine and console output captured in log, then builds only the components it needs.
 * Missions fills the singleton manager's mission list, which holds no missions after the reset, as
 * the Current test relies on. Draw seeds Unity's random generator with 7 before taking 4000 picks,
 * so the weighted-pick ratios repeat exactly between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Box = MagicBoxGenerator.MagicBoxBonus;
using T = Item.TypeItem;

/// <summary>
/// The rules under the game's jobs that need no scene: wallet, upgrades, mission progress, weighted
/// picks, the pattern difficulty window, the bezier path and the server's JSON helpers.
/// </summary>
public class RulesTests : IDisposable
{
	readonly StringWriter log = new StringWriter();

	public RulesTests()
	{
		PlayerPrefs.path = null;
		Engine.Reset();
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
	}

	static MissionManager Manager { get { return MissionManager.Instance; } }

	static List<Mission> Missions(params bool[] done)
	{
		var list = Manager.missions;
		for (int i = 0; i < done.Length; i++)
			list.Add(new Mission { missionIndex = i, missionName = "M" + i, IsMissionCompleted = done[i] });
		return list;
	}

	/// <summary>
	/// One engine step runs the new components' start-up, so the wallet has loaded or granted its
	/// resources before the test reads it.
	/// </summary>
	static MoneyManager StartWallet()
	{
		new GameObject("Facebook").AddComponent<FacebookCatManager>();
		var wallet = new GameObject("Wallet").AddComponent<MoneyManager>();
		Engine.Step();
		return wallet;
	}

	/// <summary>
	/// Reads what was persisted, not the wallet's in-memory values.
	/// </summary>
	static (int, int) Saved() { return (MoneyManager.GetSavedCoin(), MoneyManager.GetSavedMilk()); }

	[Fact]
	public void WalletGivesStarterOnlyOnFirstRunAndSpendsOnlyWhatItHolds()
	{
		var wallet = StartWallet();
		Assert.Equal((100, 10), (wallet.coin, wallet.milk));
		Assert.Equal((100, 10), Saved());

		Assert.True(wallet.SpendMoney(false, 0));
		// Zero spends succeed, negative and over-balance spends fail, and a negative add is
		// ignored, all without touching the balance.
		Assert.False(wallet.SpendMoney(false, -5));
		Assert.False(wallet.SpendMoney(false, 101));
		Assert.False(wallet.SpendMoney(true, 11));
		wallet.AddMoney(true, -3);
		Assert.Equal((100, 10), (wallet.coin, wallet.milk));
		Assert.Equal((100, 10), Saved());

		Assert.True(wallet.SpendMoney(false, 100));
		Assert.True(wallet.SpendMoney(true, 10));
		wallet.AddMoney(true, 7);
		// 100 - 100 leaves 0 coins; 10 - 10 + 7 leaves 7 milk, and both are saved.
		Assert.Equal((0, 7), (wallet.coin, wallet.milk));
		Assert.Equal((0, 7), Saved());

		// One saved key is enough to skip the starter resources.
		Engine.Reset();
		PlayerPrefs.path = null;
		PlayerPrefs.SetInt(MoneyManager.coinKey, 5);
		wallet = StartWallet();
		// Only the coin key exists, so no starter is given and milk reads 0.
		Assert.Equal((5, 0), (wallet.coin, wallet.milk));
		Assert.Equal((5, 0), Saved());
	}

	[Fact]
	public void UpgradePricesDoubleFrom500AndLevelsStayWithin0To10()
	{
		// Price is 500 doubled per level, so level 9 costs 500 × 512 = 256000; level -1 and the
		// top level 10 cost 0.
		Assert.Equal(new[] { 500, 1000, 256000, 0, 0 },
			new[] { 0, 1, 9, -1, 10 }.Select(l => Upgrades.GetBonusPrice(Upgrades.Bonuses.JUMP, l)));
		// Cases run in order: 11 and -1 are rejected and keep the earlier 10, while 0 is accepted.
		foreach (var (level, kept) in new[] { (10, 10), (11, 10), (-1, 10), (0, 0) })
		{
			Upgrades.SetBonusLevel(Upgrades.Bonuses.MAGNET, level);
			Assert.Equal(kept, Upgrades.GetBonusLevel(Upgrades.Bonuses.MAGNET));
		}
	}

	[Fact]
	public void ProgressCountsTheUnbrokenRunAndOpensOnlyTheFirstIncomplete()
	{
		var m = Missions(true, true, false, true, false);
		Assert.Same(m[2], Manager.FirstIncompleted);
		// Player level counts the unbroken run of completed missions from the start: true, true,
		// false gives 2.
		Assert.Equal(2, Manager.PlayerLevel);
		Assert.True(Manager.IsMissionAvailable(new Mission { missionIndex = -1 }));
		// Index -1 is always available; completed missions and the first incomplete one are, but
		// mission 4 after the gap is not.
		Assert.Equal(new[] { true, true, true, true, false }, m.Select(Manager.IsMissionAvailable));

		m[0].IsMissionCompleted = false;
		Assert.Equal(0, Manager.PlayerLevel);
		Assert.Same(m[0], Manager.FirstIncompleted);
		foreach (var mission in m)
			mission.IsMissionCompleted = true;
		Assert.Equal(5, Manager.PlayerLevel);
		Assert.Null(Manager.FirstIncompleted);
	}

	[Fact]
	public void CurrentIsCachedFallsBackToTheLastAndNextFollowsIt()
	{
		// With no missions Current throws a plain Exception.
		Assert.Throws<Exception>(() => Manager.Current);
		var m = Missions(true, false, false);
		Assert.Same(m[1], Manager.Current);
		Assert.Same(m[2], Manager.Next);
		m[1].IsMissionCompleted = true;
		// Current is cached, so completing it does not move it; setting it to null makes it look
		// again, falling back to the last mission when all are done.
		Assert.Same(m[1], Manager.Current);

		m[2].IsMissionCompleted = true;
		Manager.Current = null;
		Assert.Same(m[2], Manager.Current);
		Assert.Same(m[2], Manager.Next);
	}

	[Fact]
	public void MissionLengthAddsNormalGapsAndTheControllerStartOffset()
	{
		var mission = new Mission { chunkLength = 2, numberOfChunks = 3, setting = Setting.Normal };
		Assert.Equal(360f, mission.MissionLength);
		mission.setting = Setting.Cave;
		Assert.Equal(300f, mission.MissionLength);
		new GameObject("Game").AddComponent<GameController>().posStart = new Vector3(0, 0, 10);
		// With the Cave setting, a controller starting at z 10 moves the length from 300 to 340.
		Assert.Equal(340f, mission.MissionLength);
	}

	static List<TR> Draw<TR>(Func<TR> pick)
	{
		UnityEngine.Random.InitState(7);
		return Enumerable.Range(0, 4000).Select(_ => pick()).ToList();
	}

	[Fact]
	public void MagicBoxPicksByWeightAndGivesNullWhenThereIsNothingToPick()
	{
		var box = new GameObject("Box").AddComponent<MagicBoxGenerator>();
		Assert.Equal(Box.Null, box.GetRandomBonus().type);
		foreach (var (type, chance) in new[] { (Box.Coin, 0f), (Box.Milk, 1f), (Box.Start, 0f), (Box.GoldenRain, 3f) })
			box.bonuses.Add(new MagicBoxGenerator.BonusChance { type = type, chance = chance });
		var picks = Draw(() => box.GetRandomBonus().type);
		Assert.Equal(4000, picks.Count(p => p == Box.Milk || p == Box.GoldenRain));
		// Zero-chance entries never come up; Milk 1 against GoldenRain 3 gives GoldenRain about
		// 3/4 of the picks.
		Assert.InRange(picks.Count(p => p == Box.GoldenRain) / 4000.0, 0.72, 0.78);

		box.bonuses.RemoveAll(b => b.chance > 0);
		Assert.Equal(Box.Null, box.GetRandomBonus().type);
	}

	[Fact]
	public void BonusGeneratorPicksByWeightAndKeepsOneOfATypeOnTheTrack()
	{
		var bonuses = new GameObject("Bonuses").AddComponent<BonusGenerator>();
		Assert.Equal(T.Null, bonuses.GetRandomBonus());
		foreach (var (type, chance) in new[] { (T.ItemJump, 0f), (T.Null, 1f), (T.ItemMagnet, 3f) })
			bonuses.bonuses.Add(new BonusGenerator.BonusChance { type = type, chance = chance });
		var picks = Draw(bonuses.GetRandomBonus);
		Assert.DoesNotContain(T.ItemJump, picks);
		// A Null entry with chance 1 out of 4 total gives Null on about a quarter of picks.
		Assert.InRange(picks.Count(p => p == T.Null) / 4000.0, 0.22, 0.28);

		var magnet = new GameObject("Magnet").transform;
		Assert.True(bonuses.CanGenerateBonus(T.ItemMagnet));
		bonuses.AddLastGeneratedBonus(T.ItemMagnet, magnet);
		// A type is blocked while a generated bonus of that type is active; deactivating or
		// removing it frees the type again.
		Assert.False(bonuses.CanGenerateBonus(T.ItemMagnet));
		Assert.True(bonuses.CanGenerateBonus(T.ItemJump));
		magnet.gameObject.SetActive(false);
		Assert.True(bonuses.CanGenerateBonus(T.ItemMagnet));
		magnet.gameObject.SetActive(true);
		Assert.False(bonuses.CanGenerateBonus(T.ItemMagnet));
		bonuses.RemoveBonus(magnet);
		Assert.True(bonuses.CanGenerateBonus(T.ItemMagnet));
	}

	[Fact]
	public void PatternWindowIsInclusiveAndMovesWithMissionAndDifficulty()
	{
		var floors = new GameObject("Floors").AddComponent<FloorGenerator>();
		var m = Missions(false, false, false);
		// Mission 2 on Normal takes 12..22; mission 0 on Normal 10..20; mission 2 on Hard 22..32.
		foreach (var (index, difficulty, pattern, match) in new[] {
			(2, Difficulty.Normal, 12, true), (2, Difficulty.Normal, 22, true),
			(2, Difficulty.Normal, 11, false), (2, Difficulty.Normal, 23, false),
			(0, Difficulty.Normal, 11, true), (2, Difficulty.Hard, 23, true) })
		{
			Manager.Current = m[index];
			m[index].missionDifficulty = difficulty;
			floors._patterns = new List<ItemPattern> { new ItemPattern { difficulty = pattern } };
			// Cleared per case, so the message checked belongs to this case only.
			log.GetStringBuilder().Clear();
			floors.GetMatchingPatterns();
			Assert.True(match != log.ToString().Contains("No patterns for mission"), $"{index} {difficulty} {pattern}");
		}
	}

	[Fact]
	public void BezierEndsAtItsEndPointsAndMovesAtConstantSpeed()
	{
		Vector3 a = Vector3.zero, d = new Vector3(10, 10, 0);
		var curve = new LTBezier(a, a, new Vector3(0, 10, 0), d, 0.01f);
		Assert.True(Vector3.Distance(a, curve.point(0)) < 1e-4f);
		Assert.True(Vector3.Distance(d, curve.point(1)) < 1e-4f);

		// Sums 20 chords over the parameter range as an estimate of arc length.
		float Arc(float u0, float u1)
		{
			float sum = 0;
			for (int i = 0; i < 20; i++)
				sum += Vector3.Distance(curve.point(u0 + (u1 - u0) * i / 20), curve.point(u0 + (u1 - u0) * (i + 1) / 20));
			return sum;
		}
		for (int i = 0; i < 10; i++)
			Assert.InRange(Arc(i / 10f, (i + 1) / 10f), curve.length / 10 * 0.98f, curve.length / 10 * 1.02f);
	}

	[Fact]
	public void ServerJsonHelpersReadNumbersAndStringsElseTheDefault()
	{
		var j = new JSONObject("{\"n\":42,\"s\":\"17\",\"t\":\"cat\",\"b\":true,\"a\":[1],\"z\":null}");
		Assert.Equal(new[] { 42, 17, -1, -1, -1, -1 },
			new[] { "n", "s", "b", "a", "z", "missing" }.Select(k => ServerManager.getJsonInt(j, k, -1)));
		Assert.Equal(new[] { "42", "cat", "-", "-", "-", "-" },
			new[] { "n", "t", "b", "a", "z", "missing" }.Select(k => ServerManager.getJsonString(j, k, "-")));
	}
}
