using DG.Tweening;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Writings "Gain" on mission confirmation popups.
    /// </summary>
    public class GainTitleStatView : StatView
    {

    }
}
