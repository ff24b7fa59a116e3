/*
 * Builds the shared prefabs on first access and caches them in static fields, so later calls and
 * later scenes get the same objects. Items are objects with an Item component and a model child,
 * plus a box collider when a size is given. Obstacles also get the obstacle material and a second,
 * shadow model. The order of the Items list is tied to the type numbers GamePlay.Fill gives
 * pattern letters.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The project's prefabs (assets shared by the scenes), with blank placeholders for the art.
/// </summary>
public static class Prefabs
{
	public static readonly Material obstacles = new Material { name = "obstacles" };
	public static readonly Material obstaclesShadow = new Material { name = "obstacles_shadow" };

	static GameObject floor, transition, levelEnd, prize;
	static List<GameObject> items, decorations, clouds, sideDecorations, boxPrizes;

	/// <summary>
	/// The ?? caches: the first call builds the floor prefab and stores it, and later calls return
	/// the stored one.
	/// </summary>
	public static GameObject Floor { get { return floor ?? (floor = Engine.Prefab("floor", go => go.AddComponent<FloorItem>())); } }

	// A transition rises over the track; its raised part is ground that moving obstacles stop at.
	public static GameObject Transition
	{
		get
		{
			return transition ?? (transition = Engine.Prefab("transition", go =>
			{
				go.AddComponent<FloorItem>().Transition = true;
				var ground = Ui.Obj("bridge", go);
				// The layer comes from the name "Ground" that Host.Start registers.
				ground.layer = LayerMask.NameToLayer("Ground");
				var box = ground.AddComponent<BoxCollider>();
				// The bridge box spans y 0 to 2.5 and z 2 to 28 relative to the transition, 5
				// wide.
				box.center = new Vector3(0, 1.25f, 15);
				box.size = new Vector3(5, 2.5f, 26);
			}));
		}
	}

	public static GameObject LevelEnd { get { return levelEnd ?? (levelEnd = Engine.Prefab("level_end", go => Model(go))); } }

	public static GameObject Prize
	{
		get
		{
			return prize ?? (prize = Engine.Prefab("prize", go =>
			{
				Ui.Add<Animation>(go, "model_chest").length = 0.5f;
				Ui.Obj("Particle System", go, false);
			}));
		}
	}

	/// <summary>
	/// A material is set only when one is given; otherwise the renderer keeps whatever it starts
	/// with.
	/// </summary>
	static MeshRenderer Model(GameObject parent, Material material = null)
	{
		var renderer = Ui.Add<MeshRenderer>(parent, "model");
		if (material != null)
			renderer.sharedMaterial = material;
		return renderer;
	}

	/// <summary>
	/// A zero size skips the collider, as for the bonus item and the decorations.
	/// </summary>
	static GameObject Item(string name, Item.TypeItem type, Vector3 size, Vector3 center, bool obstacle = false)
	{
		return Engine.Prefab(name, go =>
		{
			go.tag = "Item";
			var item = go.AddComponent<Item>();
			item.typeItem = type;
			item.isObstacle = obstacle;
			item.RandomMoveObject = Model(go, obstacle ? obstacles : null).gameObject;
			if (obstacle)
				Model(go, obstaclesShadow).name = "shadow";
			if (size != Vector3.zero)
			{
				var box = go.AddComponent<BoxCollider>();
				box.size = size;
				box.center = center;
			}
		});
	}

	/// <summary>Track items in pattern type order: type N is entry N - 1.</summary>
	public static List<GameObject> Items
	{
		get
		{
			if (items != null)
				return items;
			var small = new Vector3(0.5f, 0.5f, 0.5f);
			var up = new Vector3(0, 0.5f, 0);
			// These two need extra setup, so they are built before the list; they go in at
			// positions 5 and 6, matching 'v' (type 6) and 't' (type 7).
			var moving = Item("moving_obstacle", global::Item.TypeItem.Moving_Obstacle, new Vector3(1, 1, 0.8f), up, true);
			var movingItem = moving.GetComponent<Item>();
			movingItem.speedMove = 5;
			movingItem.sfxName = "cart";
			movingItem.RandomMoveObject.AddComponent<Animation>();
			moving.AddComponent<MovingObstacle>();
			// This object is an obstacle even though its item type is Null; ThinThickObstacle
			// holds its thin and thick children.
			var thinThick = Item("thin_thick", global::Item.TypeItem.Null, new Vector3(0.6f, 1, 0.4f), up, true);
			var variants = thinThick.AddComponent<ThinThickObstacle>();
			variants.thinObject = Ui.Obj("thin", thinThick);
			variants.thickObject = Ui.Obj("thick", thinThick);
			return items = new List<GameObject>
			{
				Item("coin", global::Item.TypeItem.Coin, small, up),
				Item("barrel", global::Item.TypeItem.Null, new Vector3(1, 0.8f, 0.6f), new Vector3(0, 0.4f, 0), true),
				Item("bar", global::Item.TypeItem.Null, new Vector3(1.2f, 0.6f, 0.4f), Vector3.zero, true),
				Item("bonus", global::Item.TypeItem.Bonus, Vector3.zero, Vector3.zero),
				Item("magic_box", global::Item.TypeItem.MagicBox, small, up),
				moving,
				thinThick,
				Item("bonus_jump", global::Item.TypeItem.ItemJump, small, up),
				Item("bonus_magnet", global::Item.TypeItem.ItemMagnet, small, up),
				Item("bonus_sprint", global::Item.TypeItem.ItemSprint, small, up),
				Item("bonus_invertor", global::Item.TypeItem.ItemInvertor, small, up),
				Item("bonus_multiply", global::Item.TypeItem.ItemMultiply, small, up),
			};
		}
	}

	public static List<GameObject> Decorations
	{
		get { return decorations ?? (decorations = new List<GameObject> { Item("shell", global::Item.TypeItem.Null, Vector3.zero, Vector3.zero), Item("rope", global::Item.TypeItem.Null, Vector3.zero, Vector3.zero) }); }
	}

	public static List<GameObject> Clouds
	{
		get
		{
			if (clouds != null)
				return clouds;
			var cloud = Item("cloud", global::Item.TypeItem.Null, Vector3.zero, Vector3.zero);
			var item = cloud.GetComponent<Item>();
			// Clouds get a random position range of x -20 to 20 and y 10 to 15.
			item.PositionRandomMin = new Vector3(-20, 10, 0);
			item.PositionRandomMax = new Vector3(20, 15, 0);
			return clouds = new List<GameObject> { cloud };
		}
	}

	public static List<GameObject> SideDecorations
	{
		get
		{
			if (sideDecorations != null)
				return sideDecorations;
			var palm = Item("palm", global::Item.TypeItem.Null, Vector3.zero, Vector3.zero);
			palm.GetComponent<Item>().RotationRandomPeriod = 90;
			return sideDecorations = new List<GameObject> { palm, Item("mast", global::Item.TypeItem.Null, Vector3.zero, Vector3.zero) };
		}
	}

	/// <summary>What the mystery box shows for coins, milk and boosters.</summary>
	public static List<GameObject> BoxPrizes
	{
		get
		{
			if (boxPrizes != null)
				return boxPrizes;
			// The order coins, milk, booster is what GamePlay's magic box index relies on.
			boxPrizes = new List<GameObject>();
			foreach (var name in new[] { "coins_prize", "milk_prize", "booster_prize" })
				boxPrizes.Add(Engine.Prefab(name, go => go.AddComponent<RotateModel>()));
			return boxPrizes;
		}
	}
}
