// Stands in for the PoolManager plug-in's pool list (PathologicalGames.SpawnPoolsDict): pools by name.
// The game's scenes hold a "views" pool (dialogs, list items, effects) and a "stats" pool (toasts);
// both exist from the first time any pool is asked for.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPoolsDict
    {
        /// <summary>Names of the pools that the game's scenes hold.</summary>
        private static readonly string[] PoolNames = { "views", "stats" };

        private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();
        private GameObject root;

        public SpawnPool this[string key]
        {
            get
            {
                SpawnPool pool;
                if (!TryGetValue(key, out pool))
                {
                    throw new KeyNotFoundException("PoolManager: no pool named '" + key + "'.");
                }
                return pool;
            }
        }

        public bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            EnsurePools();
            return pools.TryGetValue(poolName, out spawnPool);
        }

        public bool ContainsKey(string poolName)
        {
            EnsurePools();
            return pools.ContainsKey(poolName);
        }

        private void EnsurePools()
        {
            if (root == null)
            {
                // First use, or the pools' objects were destroyed with their world: make them again.
                pools.Clear();
                root = new GameObject("PoolManager");
                Object.DontDestroyOnLoad(root);
                foreach (string name in PoolNames)
                {
                    GameObject go = new GameObject(name);
                    go.transform.SetParent(root.transform, false);
                    SpawnPool pool = go.AddComponent<SpawnPool>();
                    pool.poolName = name;
                    pools[name] = pool;
                }
            }
        }
    }
}
