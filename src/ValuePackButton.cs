/*
 * HUD button that cycles through pack icons and plays an attention effect while its counter is
 * non-zero. Awake hides the button and the effect. Start waits until Game.IsReady and then runs
 * IconUpdate, which builds a looping tween sequence that fires two animator triggers and swaps to
 * the next icon every three seconds. UpdateContent replaces the icon list and counter and shows
 * the button. OnClick forwards to the onClick listeners only when the tutorial allows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ValuePackButton : MonoBehaviour
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private RectTransform counter;

	[SerializeField]
	private CounterView counterView;

	[SerializeField]
	private Animator m_buttonEffect;

	public UnityEvent onClick = new UnityEvent();

	private List<Sprite> _icons = new List<Sprite>();

	private TimeSpan timeDuration;

	private DateTime timeEnd;

	private int _counter;

	private Sprite _currentIcon;

	private Sequence effectAnim;

	/// <summary>
	/// Trigger hashes are computed once, so SetTrigger does not have to hash a string on every
	/// call.
	/// </summary>
	private readonly int firstAnim = Animator.StringToHash("first");

	private readonly int secondAnim = Animator.StringToHash("second");

	public void UpdateContent(List<Sprite> icons, int counter = 0)
	{
		_counter = counter;
		_icons.Clear();
		// The icon on display is kept first so the rotation continues from it. Distinct removes
		// repeats: current A plus [A, B] gives [A, B].
		if (_currentIcon != null)
		{
			_icons.Add(_currentIcon);
		}
		_icons.AddRange(icons);
		_icons = _icons.Distinct<Sprite>().ToList<Sprite>();
		button.gameObject.SetActive(true);
		counterView.UpdateCount(gameObject, counter);
		// Only a sequence that is already playing is paused or resumed here; a paused sequence is
		// resumed by the IconUpdate loop within three seconds.
		if (effectAnim != null && effectAnim.IsPlaying())
		{
			if (_counter == 0)
			{
				effectAnim.Pause();
				return;
			}
			effectAnim.Play();
		}
	}

	private IEnumerator IconUpdate()
	{
		this._currentIcon = null;
		m_buttonEffect.gameObject.SetActive(true);
		effectAnim = DOTween.Sequence();
		// Each loop waits 5 seconds and fires "first", then waits 5 seconds and fires "second", so
		// one trigger fires every 5 seconds, alternating between the two.
		effectAnim.AppendInterval(5f);
		effectAnim.AppendCallback(delegate
		{
			m_buttonEffect.SetTrigger(firstAnim);
		});
		effectAnim.AppendInterval(5f);
		effectAnim.AppendCallback(delegate
		{
			m_buttonEffect.SetTrigger(secondAnim);
		});
		effectAnim.SetLoops(-1, LoopType.Restart);
		effectAnim.Play();
		while (true)
		{
			if (_counter == 0)
			{
				effectAnim.Pause();
			}
			else
			{
				effectAnim.Play();
			}
			// The counter is checked once per three-second cycle to pause or resume the effect.
			yield return new WaitForSeconds(3f);
			if (_icons.Count > 0)
			{
				// The next index wraps around: with 3 icons and the current one at index 2, (2 + 1
				// + 3) % 3 gives 0. A current icon that is no longer in the list restarts the
				// rotation at index 0.
				int num = _icons.IndexOf(this._currentIcon);
				if (this._currentIcon == null || num < 0)
				{
					num = 0;
				}
				else
				{
					num = Mathf.Max(0, num);
					num = Mathf.Min(num, _icons.Count - 1);
					num = (num + 1 + _icons.Count) % _icons.Count;
				}
				this._currentIcon = _icons[num];
				(button.targetGraphic as Image).sprite = this._currentIcon;
				// The image is resized to the new sprite, so icons of different sizes display at
				// their own dimensions.
				DisplayUtil.SetNativeSizeFromSprite(button.targetGraphic as Image, this._currentIcon);
			}
		}
	}

	private bool CheckWait()
	{
		return Game.IsReady;
	}

	private void Awake()
	{
		button.gameObject.SetActive(false);
		m_buttonEffect.gameObject.SetActive(false);
	}

	private IEnumerator Start()
	{
		yield return new WaitUntil(new Func<bool>(CheckWait));
		StartCoroutine(IconUpdate());
	}

	public void OnClick()
	{
		if (!Game.Instance.TutorialCanOpen("buyer_pack"))
		{
			return;
		}
		AudioController.Play("button_click");
		onClick.Invoke();
	}
}
