/*
 * Live-event info dialog that registers itself as the static instance on Awake and, before
 * showing, enables the OK button and tweens its height to 350 over 0.3 s.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.UI;

public class ChristmasRewardView : LiveEventInfoView
{
    public static ChristmasRewardView instance;   

    protected override void Awake()
    {
        instance = this;
        base.Awake();      
    }
    
    protected override void OnShadeClick() // override to do nothing
    {
    }

    protected override void OnBeforeShow(LiveEventBase liveEvent)
    {
        okButton.gameObject.SetActive(true);

        rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350), 0.3f, false);
        base.OnBeforeShow(liveEvent);
    }
}
