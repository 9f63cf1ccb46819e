/*
 * Base class for dialogs with a four-state lifecycle. Show calls OnShowStart (OPENING, navigation
 * entry, shade, activation), grows the height from 62 to 430 and ends in OnShowEnd (OPEN, dialog
 * camera). Hide calls OnHideStart (CLOSING, navigation removal, shade fade), shrinks back to 62
 * and ends in OnHideEnd (CLOSED, camera off, deactivation). Subclasses that replace Show or Hide
 * keep calling these hooks in the same order so navigation, shade and cameras stay in step.
 */
using DG.Tweening;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public abstract class DialogView : UIBehaviour
{
	[SerializeField]
	public bool useDialogCamera;
	[SerializeField]
	public bool disableUICamera;
	[SerializeField]
	public bool hideOnClose;
	[SerializeField]
	protected DialogCanvas dialogCanvas;

	[SerializeField]
	protected bool useShade=true;
	
	protected RectTransform rectTransform;

	protected DialogState state = DialogState.CLOSED;

	protected override void Awake()
	{
		rectTransform = this.transform as RectTransform;
		(this.transform as RectTransform).anchoredPosition = new Vector2();
		// Starts inactive; the view appears only through Show.
		gameObject.SetActive(false);
		if(dialogCanvas!=null)
		{
			dialogCanvas.OnShadeClick.AddListener(_OnShadeClick);
		}
		Game.Navigation.onBack.AddListener(OnNavigation);
	}

	void _OnShadeClick()
	{
		// The canvas notifies every registered dialog, so only an active one reacts.
		if(gameObject.activeSelf)
		{
			OnShadeClick();
		}
	}

	protected virtual void OnShadeClick()
	{
		//avoid closing this view when its transitioning
		if(state == DialogState.OPEN)
		{
			Game.Navigation.Back(gameObject);
		}
	}

	protected virtual void OnNavigation(GameObject view)
	{
		// Every dialog listens to onBack, so each one compares the reported view with its own
		// object.
		if(view == gameObject)
		{
			//when pressing the back button always go back
			Hide();
        }
    }
    
    protected virtual void OnBackButtonClick()
    {
        Game.Navigation.Back(gameObject);
    }

    public virtual void PlayButtonClickSound()
    {
        AudioController.Play("button_click");
    }
    
    public virtual void Show()
    {
        OnShowStart();
        RectTransform T = this.transform as RectTransform;
        T.DOKill(false);
        T.sizeDelta = new Vector2(T.sizeDelta.x, 62);
        T.DOSizeDelta(new Vector2(T.sizeDelta.x, 430), 0.5f, false).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }

    public virtual void Hide()
    {
        OnHideStart();
        RectTransform T = this.transform as RectTransform;
        T.DOSizeDelta(new Vector2(T.sizeDelta.x, 62), 0.5f, false).SetDelay(0.0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
    }

    public bool IsVisible
    {
        // True while opening, open or closing; false only once fully closed.
        get { return state != DialogState.CLOSED; }
    }

    protected virtual void OnShowStart()
    {
        Game.Navigation.Add(gameObject);
        state = DialogState.OPENING;
        if(useShade)
        {
            if(dialogCanvas != null)
            {
                dialogCanvas.ShadeShow();
            }
        }
        gameObject.SetActive(true);
    }

    protected virtual void OnShowEnd()
    {
        state = DialogState.OPEN;
        if(useDialogCamera)
        {
            dialogCanvas.SetDialogCamera(true, disableUICamera);
        }
    }
    
    protected virtual void OnHideStart()
    {
        Game.Navigation.Remove(gameObject);
        state = DialogState.CLOSING;
        // Keeps the dialog camera on while closing unless hideOnClose is set; OnHideEnd switches
        // it off in every case.
        dialogCanvas.SetDialogCamera(!hideOnClose && useDialogCamera, disableUICamera);
        if(dialogCanvas != null)
        {
            dialogCanvas.ShadeHide();
        }
    }

    protected virtual void OnHideEnd()
    {
        dialogCanvas.SetDialogCamera(false, disableUICamera);
        state = DialogState.CLOSED;
        dialogCanvas.UpdateVisibility();
        gameObject.SetActive(false);
    }
}
