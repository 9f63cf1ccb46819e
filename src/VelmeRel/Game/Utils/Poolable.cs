using System;
using UnityEngine;

namespace VelmeRel.Game.Utils {
    /// <summary>
    /// A view that the Pooler hands out and takes back: Destroy() returns it to its pool.
    /// </summary>
    public class Poolable : BaseBehaviour {
        [NonSerialized]
        internal string poolName;
        [NonSerialized]
        internal bool spawned;

        /// <summary>
        /// Give the object back to its pool (an object that no pool handed out is destroyed).
        /// </summary>
        public virtual void Destroy() {
            if (poolName == null) {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            Pooler.Despawn(this);
        }
    }
}
