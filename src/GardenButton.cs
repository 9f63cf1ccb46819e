/*
 * Shows a garden button once the game is ready and the garden is enabled, with a speech bubble
 * that pops in and out forever. Clicks open the garden dialog unless the tutorial blocks them.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using DriftwoodIsland;
using DriftwoodIsland.Data;

using DG.Tweening;

public class GardenButton : MonoBehaviour
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private RectTransform bubble;
	private Sequence bubbleAnim;

	public static GardenButton instance;
	public RectTransform rectTransform;

	void Awake()
	{
		instance = this;
		rectTransform = transform as RectTransform;

		// Both stay hidden until the Start coroutine sees CheckValidity pass.
		button.gameObject.SetActive(false);
		bubble.gameObject.SetActive(false);
	}

	bool CheckValidity()
	{
		return Game.IsReady && Collection.World.UseGarden;
	}

	IEnumerator Start()
	{
		yield return new WaitUntil(CheckValidity);

		button.gameObject.SetActive(true);
		bubble.gameObject.SetActive(true);

		bubble.localScale = Vector3.zero;

		// Each loop waits 5 s, scales up over 1.3 s, holds 4 s and shrinks over 0.4 s, a 10.7 s
		// cycle repeated forever.
		bubbleAnim = DOTween.Sequence();
		bubbleAnim.AppendInterval(5f);
		bubbleAnim.Append(bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
		bubbleAnim.AppendInterval(4f);
		bubbleAnim.Append(bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
		bubbleAnim.SetLoops(-1);
		bubbleAnim.Play();
	}

	public void OnClick()
	{
		// Click is ignored while the tutorial does not allow this step, so no sound plays.
		if (!Game.Instance.TutorialCanOpen("buyer_pack"))
		{
			return;
		}

		AudioController.Play("button_click");

		DialogGarden.instance.Show();
	}
}
