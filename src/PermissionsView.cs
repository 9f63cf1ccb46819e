/*
 * A dialog asking for Android external storage write permission, reachable through a static
 * instance set in Awake. Check asks Permissions to check the permission and passes Show as the
 * listener's first callback. Pressing OK plays a click, hides the dialog and requests the
 * permission.
 */
using UnityEngine;
using DG.Tweening;

public class PermissionsView : DialogView
{
    public static PermissionsView instance;
    const string WRITE_EXTERNAL_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";
    const string DONT_ASK_TAG = "write_external_storage_permission_asks";

    protected override void Awake()
    {
        instance = this;

        base.Awake();
    }

    /// <summary>
    /// Empty, so tapping the shade does not close the dialog.
    /// </summary>
    protected override void OnShadeClick()
    {
    }

    public void OnOkClick()
    {

        AudioController.Play("button_click");
        Hide();
        Permissions.AskForPermission(WRITE_EXTERNAL_STORAGE);
    }

    public void Check()
    {
        Permissions.CheckPermission(WRITE_EXTERNAL_STORAGE, new PermissionAskListener(Show, null, null, null));
        
    }

    public override void Show()
    {
        OnShowStart();

        RectTransform rect = transform as RectTransform;
        rect.DOKill(false);

        // Show scales from 0.01 to full over 0.5 s with an overshoot ease, and Hide runs the
        // reverse with InBack before OnHideEnd.
        rect.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        rect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }

    public override void Hide()
    {
        OnHideStart();

        RectTransform rect = transform as RectTransform;

        rect.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).SetDelay(0.0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
    }
}
