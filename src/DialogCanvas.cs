/*
 * Canvas that hosts the dialogs: it owns the fading background shade, passes shade clicks to
 * listeners through OnShadeClick, insets the main container on screens whose settings report
 * hasBang, and chooses which camera renders the canvas. Every frame it also shows a click-blocking
 * graphic while the logbook or fight view is active.
 */
using DG.Tweening;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class DialogCanvas : UIBehaviour
{
    [SerializeField]
    public Camera dialogCamera;
    [SerializeField]
    public Camera dialogCameraVfx;
    [SerializeField]
    private RectTransform mainContainer;
    [HideInInspector]
    public UnityEvent OnShadeClick = new UnityEvent();
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float shadeOpacity = 0.45f;
    [SerializeField]
    private Image shade;
    [SerializeField]
    private EmptyGraphic clickPreventer;

    private Canvas canvas;
    private bool _enabled;
    private bool _disableMainCamera;

    protected override void Awake()
    {
        shade.color = Color.clear;
        shade.gameObject.SetActive(false);
        canvas = GetComponent<Canvas>();
        ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
        // Applies the current screen settings right away instead of waiting for a change event.
        OnScreenChanged(ScreenDetector.DeviceScreenSettings);
    }

    private void OnScreenChanged(DeviceScreenSettings screenSettings)
    {
        if(screenSettings.hasBang)
        {
            // On such screens the container is 30 units shorter and moved 8 units down.
            mainContainer.sizeDelta = new Vector2(0, -30);
            mainContainer.anchoredPosition = new Vector2(0, -8);
        }
		else
        {
            mainContainer.sizeDelta = new Vector2(0, 0);
            mainContainer.anchoredPosition = new Vector2(0, 0);
        }
    }

    public void UpdateVisibility()
    {
        SetDialogCamera(_enabled, _disableMainCamera);
    }

    public void SetDialogCamera(bool ENABLE, bool DISABLE_UI_CAMERA)
    {
        // The arguments are stored so UpdateVisibility can apply the same settings again later.
        _enabled = ENABLE;
        _disableMainCamera = DISABLE_UI_CAMERA;
        var cam = Game.Instance.CurrentCamera;
        // The current game camera is switched off only when the dialog camera is requested and the
        // caller also asked to disable the UI camera.
        cam.enabled = !(DISABLE_UI_CAMERA && ENABLE);
        //if the build view is open we need to show the buttons above
        dialogCamera.enabled = ENABLE || Game.BuildView.IsOpen;
        // The canvas renders through the dialog camera whenever it is enabled, and through the
        // game's current camera otherwise.
        canvas.worldCamera = dialogCamera.enabled ? dialogCamera : cam;
    }

    public void OnShadeClicked()
    {
        OnShadeClick.Invoke();
    }

    public void ShadeShow(float DELAY = 0.0f)
    {
        shade.DOKill(false);
        shade.DOFade(shadeOpacity, 0.5f).SetDelay(DELAY);
        // Becomes active at once; the fade up to shadeOpacity starts after DELAY seconds.
        shade.gameObject.SetActive(true);
    }

    public void ShadeHide()
    {
        shade.DOKill(false);
        // Deactivated only when the fade ends; a later ShadeShow kills this tween, so its callback
        // cannot hide a shade that is being shown again.
        shade.DOFade(0.0f, 0.5f).OnComplete(() => {
            shade.gameObject.SetActive(false);
        });
    }

    private void Update()
    {
		bool isActive = LogbookView.instance.gameObject.activeSelf || FightView.instance.gameObject.activeSelf;
		// Toggles only on a change, so SetActive is not called every frame.
		if (clickPreventer.gameObject.activeSelf != isActive)
		{
			clickPreventer.gameObject.SetActive(isActive);
		}
    }
}
