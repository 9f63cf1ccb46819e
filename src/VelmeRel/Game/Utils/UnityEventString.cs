/*
 * Serializable event that hands one string to each of its listeners.
 */
using System;
using UnityEngine.Events;

namespace VelmeRel.Game.Utils {
    [Serializable]
    public class UnityEventString : UnityEvent<string> {
    }
}
