/*
 * Shows a gem value pack by copying the pack's gain value string into the gem label; OnDestroy is
 * overridden with an empty body.
 */
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;

public class ValuePackSevenContent : ValuePackContent<ValuePackSevenData>
{
    //*****************************
    //Gems
    [Header("Gems")]
    [SerializeField]
    private TextMeshProUGUI gemAmountText;

    public override void UpdateContent(DriftwoodIsland.Logic.ValuePackData data)
    {
        base.UpdateContent(data);

        //gems
        gemAmountText.text = _data.shopCostGain.gainValue;
    }

    public override void OnDestroy()
    {
    }
}
