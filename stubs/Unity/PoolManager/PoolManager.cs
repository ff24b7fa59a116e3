// Replacement for PathologicalGames PoolManager: spawn pools that reuse despawned instances of prefabs.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        // A pool whose object was destroyed (e.g. by a scene load) is forgotten.
        public bool ContainsKey(string poolName)
        {
            if (pools.TryGetValue(poolName, out var pool) && pool == null) pools.Remove(poolName);
            return pools.ContainsKey(poolName);
        }

        public SpawnPool this[string poolName] { get { ContainsKey(poolName); return pools[poolName]; } }

        public SpawnPool Create(string poolName)
        {
            var pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
            pool.poolName = poolName;
            return pools[poolName] = pool;
        }
    }

    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount = 1;
        internal readonly List<Transform> spawned = new List<Transform>(), despawned = new List<Transform>();
        internal int count;

        public PrefabPool(Transform prefab) { this.prefab = prefab; }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        private bool keep;
        private readonly List<PrefabPool> prefabPools = new List<PrefabPool>();

        public bool dontDestroyOnLoad
        {
            get { return keep; }
            set { keep = value; if (value) DontDestroyOnLoad(gameObject); }
        }

        public PrefabPool GetPrefabPool(Transform prefab)
        {
            return prefabPools.Find(p => p.prefab == (object)prefab);
        }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (GetPrefabPool(prefabPool.prefab) != null) { Debug.LogError("SpawnPool " + poolName + ": a PrefabPool for " + prefabPool.prefab.name + " exists already"); return; }
            prefabPools.Add(prefabPool);
            for (int i = 0; i < prefabPool.preloadAmount; i++)
            {
                var inst = Make(prefabPool);
                inst.gameObject.SetActive(false);
                prefabPool.despawned.Add(inst);
            }
        }

        private Transform Make(PrefabPool p)
        {
            var inst = (Transform)Instantiate(p.prefab);
            inst.name = p.prefab.name + (++p.count).ToString("000");
            inst.SetParent(transform, false);
            return inst;
        }

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            var p = GetPrefabPool(prefab);
            if (p == null) CreatePrefabPool(p = new PrefabPool(prefab) { preloadAmount = 0 });
            p.despawned.RemoveAll(t => t == null);
            p.spawned.RemoveAll(t => t == null);
            Transform inst;
            if (p.despawned.Count > 0) { inst = p.despawned[0]; p.despawned.RemoveAt(0); }
            else inst = Make(p);
            inst.SetParent(transform, false);
            inst.position = pos;
            inst.rotation = rot;
            p.spawned.Add(inst);
            inst.gameObject.SetActive(true);
            inst.BroadcastMessage("OnSpawned", this);
            return inst;
        }

        private PrefabPool Owner(Transform inst)
        {
            return inst == null ? null : prefabPools.Find(p => p.spawned.Contains(inst));
        }

        public bool IsSpawned(Transform instance) { return Owner(instance) != null; }

        public void Despawn(Transform instance)
        {
            var p = Owner(instance);
            if (p == null) { Debug.LogError("SpawnPool " + poolName + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool"); return; }
            instance.BroadcastMessage("OnDespawned", this);
            instance.gameObject.SetActive(false);
            p.spawned.Remove(instance);
            p.despawned.Add(instance);
        }

        public void Despawn(Transform instance, float seconds) { Despawn(instance, seconds, null); }

        public void Despawn(Transform instance, float seconds, Transform parent) { StartCoroutine(DespawnLater(instance, seconds, parent)); }

        private IEnumerator DespawnLater(Transform instance, float seconds, Transform parent)
        {
            yield return new WaitForSeconds(seconds);
            if (!IsSpawned(instance)) yield break;
            Despawn(instance);
            if (parent != null) instance.SetParent(parent);
        }
    }
}
