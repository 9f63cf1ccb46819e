// Stands in for the PoolManager plug-in's SpawnPool (PathologicalGames.SpawnPool): spawns instances of
// a prefab named by the caller under a parent, and takes them back (deactivated, kept under the pool)
// to reuse them on the next spawn of that name.
//
// The prefab of a name is Resources.Load<GameObject>(name) (a prefab given for that name, else a blank
// one); it is made to carry the component that the game's callers take from objects of that name
// (PooledPrefabComponents), so each spawned instance has it. Instances are named name001, name002 ...
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour
    {
        internal string poolName;

        private readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
        private readonly Dictionary<Transform, string> spawned = new Dictionary<Transform, string>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        /// <summary>Spawns an instance of the named prefab under the parent (keeping its local
        /// position, rotation and scale from the prefab) and gives its transform.</summary>
        public Transform Spawn(string prefabName, Transform parent)
        {
            GameObject prefab = GetPrefab(prefabName);
            Transform instance = TakeDespawned(prefabName);
            if (instance != null)
            {
                instance.SetParent(parent, false);
                instance.localPosition = prefab.transform.localPosition;
                instance.localRotation = prefab.transform.localRotation;
                instance.localScale = prefab.transform.localScale;
            }
            else
            {
                GameObject go = Instantiate(prefab, parent);
                int count;
                counts.TryGetValue(prefabName, out count);
                counts[prefabName] = ++count;
                go.name = prefabName + count.ToString("000");
                instance = go.transform;
            }
            spawned[instance] = prefabName;
            instance.gameObject.SetActive(true);
            return instance;
        }

        /// <summary>Takes back an instance that this pool spawned: deactivated and kept for reuse.</summary>
        public void Despawn(Transform instance)
        {
            string prefabName;
            if (instance == null || !spawned.TryGetValue(instance, out prefabName))
            {
                Debug.LogWarning("PoolManager: " + (instance == null ? "null" : instance.name) + " was not spawned by the pool '" + poolName + "'.");
                return;
            }
            spawned.Remove(instance);
            instance.gameObject.SetActive(false);
            instance.SetParent(transform, false);
            List<Transform> list;
            if (!despawned.TryGetValue(prefabName, out list))
            {
                list = new List<Transform>();
                despawned[prefabName] = list;
            }
            list.Add(instance);
        }

        public bool IsSpawned(Transform instance)
        {
            return instance != null && spawned.ContainsKey(instance);
        }

        private Transform TakeDespawned(string prefabName)
        {
            List<Transform> list;
            if (!despawned.TryGetValue(prefabName, out list))
            {
                return null;
            }
            while (list.Count > 0)
            {
                Transform t = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        private static GameObject GetPrefab(string prefabName)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            System.Type component = PooledPrefabComponents.Find(prefabName);
            if (component != null && prefab.GetComponent(component) == null)
            {
                prefab.AddComponent(component);
            }
            return prefab;
        }
    }
}
