/*
 * Builds the first scene: four manager objects, the splash sprites, and the lists of prefabs that
 * SplashController preloads, each with a count. Reading Prefabs here also creates and caches the
 * prefabs that later scenes reuse.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first scene: the managers that live through every scene, and the splash that preloads the pool.
/// </summary>
public static class Splash
{
	public static void Register()
	{
		Engine.AddScene("Splash", Build);
	}

	static void Build()
	{
		Ui.Obj("ServerManager").AddComponent<ServerManager>();
		Ui.Obj("FacebookCatManager").AddComponent<FacebookCatManager>();
		Ui.Obj("StatisticsManager").AddComponent<StatisticsManager>();
		Ui.Obj("PushNotificationsManager").AddComponent<PushNotificationsManager>();

		var root = Ui.Obj("Splash");
		var splash = root.AddComponent<SplashController>();
		Ui.Tween(Ui.Sprite(root, "SplashScreen", "splash").gameObject, 1, 0, 1.5f);
		splash.Sprite1 = Ui.Sprite(root, "Loading1", "loading_1");
		splash.Sprite2 = Ui.Sprite(root, "Loading2", "loading_2");

		splash.FloorPrefabs = new List<GameObject> { Prefabs.Floor, Prefabs.Transition };
		splash.OneTimePrefabs = new List<GameObject> { Prefabs.LevelEnd };
		// Items[0], the coin, gets 40 copies. The remaining track items get 4 each, starting from
		// index 1.
		splash.CommonPrefabs = new List<SplashPreloadItem> { Preload(Prefabs.Items[0], 40) };
		splash.PatternItems = new List<SplashPreloadItem>();
		for (int i = 1; i < Prefabs.Items.Count; i++)
			splash.PatternItems.Add(Preload(Prefabs.Items[i], 4));
		splash.OtherItems = new List<SplashPreloadItem>();
		// There are 3 copies each of the five decoration, cloud and side prefabs.
		foreach (var list in new[] { Prefabs.Decorations, Prefabs.Clouds, Prefabs.SideDecorations })
			foreach (var item in list)
				splash.OtherItems.Add(Preload(item, 3));
	}

	static SplashPreloadItem Preload(GameObject prefab, int count)
	{
		return new SplashPreloadItem { Item = prefab.transform, Count = count };
	}
}
