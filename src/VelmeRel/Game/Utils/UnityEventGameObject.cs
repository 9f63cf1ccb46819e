/*
 * Serializable event that hands one GameObject to each of its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace VelmeRel.Game.Utils {
    [Serializable]
    public class UnityEventGameObject : UnityEvent<GameObject> {
    }
}
