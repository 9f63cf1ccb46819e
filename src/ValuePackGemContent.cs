/*
 * Shows a gem value pack by writing the pack's gem amount as plain text after the base update;
 * OnDestroy is overridden with an empty body.
 */
using TMPro;
using UnityEngine;

public class ValuePackGemContent : ValuePackContent<DriftwoodIsland.Logic.ValuePackGemData>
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
        gemAmountText.text = _data.gemAmount.ToString();
    }

    public override void OnDestroy()
    {
    }
}
