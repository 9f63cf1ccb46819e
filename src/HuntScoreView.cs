/*
 * A row of tier pips that slides in while the tier is above zero and slides out at zero. Setting
 * Tier stores the value and refreshes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HuntScoreView : DriftwoodIsland.BasicView
{
    [SerializeField]
    private Sprite emptySprite;

    [SerializeField]
    private Sprite fullSprite;

    private int _tier = 0;

    public int Tier { set { _tier = value; Refresh(); } }

    private RectTransform rectTransform;

    [SerializeField]
    private List<Image> backgrounds;

    protected override void Awake()
    {
        base.Awake();

        rectTransform = transform as RectTransform;
    }

    public override void Refresh()
    {
        for (int i = 0; i < backgrounds.Count; i++)
        {
            // Fills _tier − 1 pips. For example, tier 3 with five backgrounds fills the first two.
            // Tier 0 or 1 fills none.
            backgrounds[i].sprite = i < _tier - 1 ? fullSprite : emptySprite;
        }

        // Stops any running slide so the new one starts from the current position.
        if (DOTween.IsTweening(rectTransform))
        {
            rectTransform.DOKill();
        }

        if (_tier > 0)
        {
            rectTransform.DOAnchorPosX(0f, 0.3f).SetEase(Ease.OutQuad);
        }
        else
        {
            // Moves left by the view's own width over 0.3 s.
            rectTransform.DOAnchorPosX(-rectTransform.rect.width, 0.3f).SetEase(Ease.OutQuad);
        }
    }
}
