/*
 * Gives shop components a Unity event that carries a CostGain payload.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{

    public class ShopManagerEvent : UnityEvent<CostGain>
    {
    }
}
