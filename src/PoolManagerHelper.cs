/*
 * Static helper around the PathologicalGames pool named "Floor". The Pool getter creates that pool
 * on first access and keeps it across scene loads. The Despawn overloads skip inactive objects
 * before returning them to the pool. The spawn helpers place the current floor or transition
 * prefab at a given z. Preload gives each prefab one prefab pool with a preload amount.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class PoolManagerHelper
{ 
    private const string PoolName = "Floor";

    /// <summary>
    /// Shared by SpawnFloor and SpawnTransition. Only its z is ever written, so x and y stay 0.
    /// </summary>
    private static Vector3 cachedVector = new Vector3();

    public static SpawnPool Pool 
    {
        get {
            if(PoolManager.Pools.ContainsKey(PoolName)){
                return PoolManager.Pools[PoolName];
            }
                Util.Log("Init pool manager");
                var pool = PoolManager.Pools.Create(PoolName);
                pool.dontDestroyOnLoad = true;
                pool.gameObject.isStatic = true;
            return pool;
        }
    }
    
    public static void Despawn(Transform t)
    {
        // Only this overload also checks IsSpawned, so transforms the pool does not own are
        // ignored; the delayed overloads check just the active state.
        if (t == null || t.gameObject == null)
        {
            return;
        }

        // An inactive object is taken to be already despawned.
        if (!t.gameObject.activeInHierarchy) return;

        if (!Pool.IsSpawned(t))
        {
            return;
        }

        Pool.Despawn(t);
    }

    public static void Despawn(Transform t, float delay)
    {
        if (!t.gameObject.activeInHierarchy) return;

        Pool.Despawn(t, delay);
    }

    public static void Despawn(Transform t, Transform parent, float delay)
    {
        if (!t.gameObject.activeInHierarchy) return;

        Pool.Despawn(t, delay, parent);
    }
    
    public static Transform SpawnFloor(float z)
    {
        cachedVector.z = z;
        return Spawn(FloorGenerator.Instance.CurrentFloorTransform, cachedVector);
    }

    public static Transform SpawnTransition(float z)
    {
        cachedVector.z = z;
        return Spawn(FloorGenerator.Instance.CurrentTransitionTransform, cachedVector);
    }

	public static Transform Spawn (Transform t, Vector3 pos)
	{
        return Pool.Spawn(t, pos, Quaternion.identity);
    }
    
    public static void Preload(List<GameObject> itemPrefabs, int itemPreloadCount)
    {
        foreach (var item in itemPrefabs)
        {
            // Null entries in the list are skipped silently, whereas a direct null call logs an
            // error.
            if (item == null) continue;
            Preload(item.transform, itemPreloadCount);
        }
    }

    public static void Preload(Transform item, int itemPreloadCount)
    {
        if (item == null)
        {
            Debug.LogError("Don't try to preload null. It's inhumanely.");
            return;
        }

        // A prefab that already has a pool is left alone, so the preload count applies only on the
        // first call.
        if (Pool.GetPrefabPool(item) != null) return;

        var prefabPool = new PrefabPool(item) { preloadAmount = itemPreloadCount };
        Pool.CreatePrefabPool(prefabPool);
    }
}
