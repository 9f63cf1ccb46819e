using DG.Tweening;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Writings "Cost" on mission confirmation popups.
    /// </summary>
    public class CostTitleStatView : StatView
    {

    }
}
