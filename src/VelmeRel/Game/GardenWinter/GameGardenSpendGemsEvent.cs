using System;
using UnityEngine.Events;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Gems to spend: amount, reason, context, and the callback told whether they were paid.
    /// </summary>
    [Serializable]
    public class GameGardenSpendGemsEvent : UnityEvent<int, string, string, UnityAction<bool>>
    {
    }
}
