using UnityEngine;

namespace VelmeRel.Game.Garden {
    /// <summary>
    /// A set of sprites kept as an asset for the garden.
    /// </summary>
    public class SpriteCollection : ScriptableObject {
    }
}
