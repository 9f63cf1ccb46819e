/*
 * Shop entry button that tracks tutorial state: it is interactable and visible only while the
 * tutorial allows "shop", rechecked on every tutorial update. Clicking it opens the shop on the
 * gem tab.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland;

[RequireComponent( typeof ( CanvasGroup ) )]
public class ShopButton : UIBehaviour {
    private CanvasGroup canvasGroup;

    protected override void Start() {
        canvasGroup = GetComponent <CanvasGroup>();

        Game.Tutorial.OnTutorialUpdate.AddListener( OnTutorialUpdate );
        OnTutorialUpdate();
    }

    void OnTutorialUpdate() {
        canvasGroup.interactable = Game.Instance.TutorialCanOpen( "shop" );
        // Locked buttons are fully transparent rather than dimmed.
        canvasGroup.alpha = canvasGroup.interactable ? 1f : 0f;
    }

    public void OnClick() {
        Game.ShopView.Open( DriftwoodIsland.Data.ShopItemType.Gem );
    }
}
