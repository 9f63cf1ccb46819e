/*
 * Drives two overlays for sharing: a snapshot panel that fades in a captured texture, and a cutout
 * whose border and focus image follow a target RectTransform every frame. Each overlay is a
 * CanvasGroup that starts invisible and lets input through. Showing an overlay makes it block
 * raycasts at once; hiding stops the blocking only when the fade-out ends. The cutout tracks its
 * target from ShowCutout until HideCutout finishes, the target is null, or the component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SharePreview : MonoBehaviour {

	[Header("Cutout")]
	[SerializeField]
	RectTransform cutoutBorder;

	[SerializeField]
	CanvasGroup cutoutCanvasGroup;

	[SerializeField]
	Image focusImage;

	RectTransform targetRT;

	[Header("Snapshot")]
	[SerializeField]
	CanvasGroup snapshotCanvasGroup;

	[SerializeField]
	RectTransform snapshotContainer;

	[SerializeField]
	RawImage snapshotImage;

	bool m_useBorder = true;

	void Awake () {
		cutoutCanvasGroup.alpha = 0;
		cutoutCanvasGroup.blocksRaycasts = false;


		snapshotCanvasGroup.alpha = 0;
		snapshotCanvasGroup.blocksRaycasts = false;

		// Each instance gets its own material, so animating its float leaves other images
		// untouched.
		snapshotImage.material = new Material(Shader.Find ("Driftwood/Default"));
	}

	public void ShowSnapshot(Texture2D texture, float width = 0, float height = 0, float duration = 0.3f, float delay = 0.2f)
	{
		snapshotImage.texture = texture;
		// If either size is near zero, both are replaced by the texture's size: width 0 and height
		// 400 with a 1024x768 texture gives 1024x768.
		if (Mathf.Approximately (0, width) || Mathf.Approximately (0, height)) {
			width = texture.width;
			height = texture.height;
		}
		(snapshotImage.transform as RectTransform).sizeDelta = new Vector2 (width, height);
		snapshotCanvasGroup.DOFade (1, duration).SetEase (Ease.OutCubic);
		snapshotCanvasGroup.blocksRaycasts  = true;

		// The shader property starts at 1 and, after the delay, tweens to 0 over the fade
		// duration.
		snapshotImage.material.SetFloat ("_MultiplyStrenght", 1);
		DOVirtual.Float (1, 0, duration, (x) =>
			{
					snapshotImage.material.SetFloat ("_MultiplyStrenght", x);
			}).SetDelay(delay);
	}
	public void HideSnapshot(float duration = 0.3f)
	{
		// Raycasts stay blocked until the fade finishes and OnHideSnapshotEnd runs.
		snapshotCanvasGroup.DOFade (0, duration).SetEase (Ease.OutCubic).OnComplete(OnHideSnapshotEnd);
	}
	void OnHideSnapshotEnd()
	{
		snapshotCanvasGroup.blocksRaycasts = false;
	}

	public void StartCutoutSnapshot()
	{
		ShowCutout (snapshotContainer);
	}
	
	public void OnDisable()
	{
		targetRT = null;
	}

	public void ShowCutout(RectTransform target, float duration = 0.3f, bool useBorder = true)
	{
		// A null target hides the cutout instead of showing it.
		if (target == null) {
			HideCutout ();
			return;
		}

		targetRT = target;
		cutoutCanvasGroup.blocksRaycasts = true;
		cutoutCanvasGroup.DOFade (1, duration).SetEase (Ease.OutCubic);
		m_useBorder = useBorder;
		cutoutBorder.gameObject.SetActive (m_useBorder);
	}

	public void HideCutout(float duration = 0.3f)
	{
		cutoutCanvasGroup.DOFade (0, duration).SetEase (Ease.OutCubic).OnComplete(OnHideCutoutEnd);
	}
	void OnHideCutoutEnd()
	{
		cutoutCanvasGroup.blocksRaycasts = false;
		targetRT = null;
	}

	void MoveFocus()
	{
		if (targetRT == null) {
			return;
		}

		// Copies the target's size, pivot and world position, so the border and focus image sit
		// exactly over it.
		cutoutBorder.sizeDelta = focusImage.rectTransform.sizeDelta = new Vector2 (targetRT.rect.width, targetRT.rect.height);
		cutoutBorder.pivot = focusImage.rectTransform.pivot = targetRT.pivot;
		cutoutBorder.position = focusImage.rectTransform.position = targetRT.position;
	}

	/// <summary>
	/// Runs after Update, so the cutout follows movements other components made in the same frame.
	/// </summary>
	void LateUpdate()
	{
		if (targetRT==null) {
			return;
		}

		MoveFocus ();
	}
}
