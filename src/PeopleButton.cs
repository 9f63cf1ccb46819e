/*
 * A singleton button that opens the shop on the characters section. It stays fully transparent and
 * non-interactive while the tutorial does not allow "people", and it checks again on each tutorial
 * update. A click also asks the SDK manager to deliver undelivered orders and awards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;
using DriftwoodIsland;

[RequireComponent(typeof(CanvasGroup))]
public class PeopleButton : UIBehaviour
{
    // Singleton
    public static PeopleButton instance;
    
    public RectTransform rectTransform;
	public RectTransform AnimationTarget;

    private CanvasGroup canvasGroup;

    protected override void Awake ()
    {
        base.Awake();
        instance = this;
    }

    protected override void Start ()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
            
        // Applied once at start, so the state is correct before any tutorial update arrives.
        OnTutorialUpdate();
    }

    private void OnTutorialUpdate()
    {
        canvasGroup.interactable = Game.Instance.TutorialCanOpen("people");
        canvasGroup.alpha = canvasGroup.interactable ? 1f : 0f;
    }
    
    public void OnClick()
    {
		Game.ShopView.Open(ShopItemType.Characters);
		DaldetiaSDKManager.Instance.PayUndeliveredOrder(true);
		DaldetiaSDKManager.Instance.PayUndeliveredAward();
    }
}
