using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// An analytics event: its id and its properties.
    /// </summary>
    [Serializable]
    public class GardenAnalyticsEvent : UnityEvent<string, Dictionary<string, object>>
    {
    }
}
