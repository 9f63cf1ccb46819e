using System.Collections.Generic;
using UnityEngine;

namespace VelmeRel.Game.Utils {
    /// <summary>
    /// Pools of views by prefab name. Spawn hands out a pooled object (or a new copy of the prefab
    /// of that name from Resources), Poolable.Destroy gives it back, Destroy empties all pools.
    /// </summary>
    public static class Pooler {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Stack<Poolable>> pools = new Dictionary<string, Stack<Poolable>>();
        private static Transform holder;

        /// <summary>
        /// Take an object of the named prefab out of its pool (or make one) and put it under the parent.
        /// </summary>
        public static T Spawn<T>(string name, Transform parent) where T : Poolable {
            GameObject prefab = GetPrefab(name);
            Poolable item = null;

            Stack<Poolable> pool;
            if (pools.TryGetValue(name, out pool)) {
                // Objects destroyed together with a former parent are skipped
                while (item == null && pool.Count > 0) {
                    item = pool.Pop();
                }
            }

            if (item != null) {
                item.transform.SetParent(parent, false);
                item.transform.localPosition = prefab.transform.localPosition;
                item.transform.localRotation = prefab.transform.localRotation;
                item.transform.localScale = prefab.transform.localScale;
                item.gameObject.SetActive(true);
            }
            else {
                GameObject go = Object.Instantiate(prefab, parent, false);
                go.name = name;
                item = go.GetComponent<T>();
                // A prefab that does not carry the component yet gets it on its copy
                if (item == null) {
                    item = go.AddComponent<T>();
                }
                item.poolName = name;
            }

            item.spawned = true;
            return (T)item;
        }

        /// <summary>
        /// Put a spawned object back into its pool, inactive and out of the view hierarchy.
        /// </summary>
        internal static void Despawn(Poolable item) {
            if (item == null || !item.spawned) {
                return;
            }
            item.spawned = false;
            item.gameObject.SetActive(false);
            item.transform.SetParent(Holder, false);

            Stack<Poolable> pool;
            if (!pools.TryGetValue(item.poolName, out pool)) {
                pool = new Stack<Poolable>();
                pools.Add(item.poolName, pool);
            }
            pool.Push(item);
        }

        /// <summary>
        /// Destroy every pooled object and forget the loaded prefabs.
        /// </summary>
        public static void Destroy() {
            foreach (Stack<Poolable> pool in pools.Values) {
                foreach (Poolable item in pool) {
                    if (item != null) {
                        Object.Destroy(item.gameObject);
                    }
                }
            }
            pools.Clear();
            prefabs.Clear();
            if (holder != null) {
                Object.Destroy(holder.gameObject);
            }
            holder = null;
        }

        private static GameObject GetPrefab(string name) {
            GameObject prefab;
            if (!prefabs.TryGetValue(name, out prefab) || prefab == null) {
                prefab = Resources.Load<GameObject>(name);
                prefabs[name] = prefab;
            }
            return prefab;
        }

        private static Transform Holder {
            get {
                if (holder == null) {
                    GameObject go = new GameObject("Pooler");
                    go.SetActive(false);
                    holder = go.transform;
                }
                return holder;
            }
        }
    }
}
