using System;
using UnityEngine;
using UnityEngine.Events;

namespace VelmeRel.Game.Garden {
    /// <summary>
    /// A level's reward for the game: its type, its rarity, and the callback that takes the reward's view.
    /// </summary>
    [Serializable]
    public class GameGardenRewardEvent : UnityEvent<GardenRewardType, GardenRewardRarity, UnityAction<GameObject>> {
    }
}
