/*
 * Draws a resource amount as a fill bar with a text label, plus a second "hint" bar that previews
 * a future amount. Setting Amount triggers Refresh, which hands the values to the required
 * StatAnimator. The animator then calls back into UpdateProgress on every update, so the fill
 * width and label follow its animated progress. SetFutureAmount starts a short coroutine that
 * slides the hint bar toward the previewed fraction. Update pulses the hint bar red while
 * flickering is on.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	[RequireComponent(typeof(StatAnimator))]
	public class AmountStatView : StatView
	{
		/// <summary>
		/// When true, a full bar that is not unlimited shows localized string 680 in upper case
		/// instead of numbers.
		/// </summary>
		public bool useDoneWhenFull { get; set; }

		public bool useEmptyWhenEmpty { get; set; }

		/// <summary>
		/// Write-only; assigning also turns the hint bar black when a hint bar is wired in, which
		/// is the same colour Update restores when not flickering.
		/// </summary>
		public Sprite DifSprite
		{
			set
			{
				this.difSprite = value;
				if (this.hintBarImage != null)
				{
					this.hintBarImage.sprite = this.difSprite;
					this.hintBarImage.color = Color.black;
				}
			}
		}

		public void SetFlickering(bool flicker)
		{
			this.flickering = flicker;
		}

		public override void Clear()
		{
		}

		public Amount Amount
		{
			get
			{
				return this.amount;
			}
			set
			{
				this.amount = value;
				this.Refresh();
			}
		}

		/// <summary>
		/// The preview is clamped to the room left in the amount, so the hint bar never passes
		/// full. Example: Max 100, Current 80, value 50 gives futureAmount 20 and a target fraction
		/// of 100/100 = 1.
		/// </summary>
		public void SetFutureAmount(float value)
		{
			// Unity cannot start a coroutine on an inactive object, so the preview is skipped
			// while hidden.
			if (!base.gameObject.activeInHierarchy)
			{
				return;
			}
			if (this.amount == null)
			{
				return;
			}
			// Cancels any running pull, so two pulls never write the bar at once; the new pull
			// starts from wherever the old one stopped.
			base.StopAllCoroutines();
			this.futureAmount = Mathf.Min(value, this.amount.Max - this.amount.Current);
			float num = (this.amount.Current + this.futureAmount) / this.amount.Max;
			// Max 0 with Current 0 gives 0/0, which is NaN; the bar then falls back to empty.
			if (float.IsNaN(num))
			{
				num = 0f;
			}
			base.StartCoroutine(this.StartPull(this.hintBarImage, this.currentHintAmount, num));
		}

		public override void Refresh()
		{
			base.Refresh();
			if (this.amount == null)
			{
				return;
			}
			// An unlimited amount is drawn as a full 0..1 range rather than from its own values.
			if (!this.amount.Unlimited)
			{
				this.statAnimator.Change = this.amount.ToParticle();
				this.UpdateProgress();
			}
			else
			{
				Change change = new Change();
				change.min = 0f;
				change.current = 1f;
				change.max = 1f;
				this.statAnimator.Change = change;
				this.UpdateProgress();
			}
		}

		protected override void Awake()
		{
			base.Awake();
			this.statAnimator = base.GetComponent<StatAnimator>();
			StatAnimator statAnimator = this.statAnimator;
			// Hooks UpdateProgress into the animator so fill and text follow each animated step,
			// not only explicit Refresh calls.
			statAnimator.onUpdate = (UnityAction)Delegate.Combine(statAnimator.onUpdate, new UnityAction(this.UpdateProgress));
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.Refresh();
		}

		public override void Init()
		{
			base.Init();
		}

		private void UpdateProgress()
		{
			// Only the right anchor moves, so the fill's width is the progress fraction of its
			// parent; for example, progress 0.25 covers a quarter.
			this.fullImage.rectTransform.anchorMax = new Vector2(this.statAnimator.progress, this.fullImage.rectTransform.anchorMax.y);
			string text = null;
			// The checks run in order full, empty, unlimited, numeric, so a full or empty label
			// takes priority over the numbers.
			if (this.statAnimator.progress == 1f && this.useDoneWhenFull && !this.amount.Unlimited)
			{
				// In the Chinese locale, the font replacer gets null for localized words and "en"
				// for numbers and the infinity sign, and the text colour is then re-read from the
				// font data.
				if (this.fontReplace != null && Localization.currentCode == "zh")
				{
					this.fontReplace.Replace(null);
					if (this._color != null)
					{
						Color c = FontManager.Data.GetShaderColor(this._color);
						this.statText.color = c;
					}
				}
				text = Localization.Get(680).ToUpper();
			}
			else if (this.statAnimator.progress == 0f && this.useEmptyWhenEmpty && !this.amount.Unlimited)
			{
				if (this.fontReplace != null && Localization.currentCode == "zh")
				{
					this.fontReplace.Replace(null);
					if (this._color != null)
					{
						Color c2 = FontManager.Data.GetShaderColor(this._color);
						this.statText.color = c2;
					}
				}
				text = Localization.Get(681).ToUpper();
			}
			else if (this.amount.Unlimited)
			{
				if (this.fontReplace != null && Localization.currentCode == "zh")
				{
					this.fontReplace.Replace("en");
					if (this._color != null)
					{
						Color c3 = FontManager.Data.GetShaderColor(this._color);
						this.statText.color = c3;
					}
				}
				text = "∞";
			}
			else
			{
				if (this.fontReplace != null && Localization.currentCode == "zh")
				{
					this.fontReplace.Replace("en");
					if (this._color != null)
					{
						Color c4 = FontManager.Data.GetShaderColor(this._color);
						this.statText.color = c4;
					}
				}
				text = DisplayUtil.ToString(this.statAnimator.Current, this.statAnimator.Max, this.showCurrent, this.showMax, this.showSign, true, 2);
			}
			// The label is written only when it changes, because this runs on every animator
			// update.
			if (this.amountTextStr != text)
			{
				this.amountTextStr = text;
			}
			else
			{
				return;
			}
			if (this.statText != null)
			{
				this.statText.text = this.amountTextStr;
			}
		}

		public void Update()
		{
			if (this.hintBarImage == null)
			{
				return;
			}
			// Resets to black only when the colour differs, so no write happens each frame once
			// flickering stops.
			if (!this.flickering && this.hintBarImage.color != Color.black)
			{
				this.hintBarImage.color = Color.black;
			}
			if (this.flickering)
			{
				// The red channel goes 0→1→0 every 2/7.5 ≈ 0.27 s, with green and blue kept at
				// zero.
				this.hintBarImage.color = new Color(Mathf.PingPong(Time.time * 7.5f, 1f), 0f, 0f, 1f);
			}
		}

		/// <summary>
		/// Moves the bar from 'from' to 'to' over 0.33 s. Example: after 0.11 s, t ≈ 0.33, so the
		/// bar is a third of the way there.
		/// </summary>
		public IEnumerator StartPull(Image pullBar, float from, float to)
		{
			float startValue = from;
			float fullSnapTime = 0.33f;
			this.currentHintAmount = startValue;
			float timerToSnap = fullSnapTime;
			while (timerToSnap > 0f)
			{
				timerToSnap -= Time.deltaTime;
				// On the last frame the timer can drop below zero and t can exceed 1; Mathf.Lerp
				// clamps t, so the bar ends exactly at 'to'.
				this.currentHintAmount = Mathf.Lerp(startValue, to, 1f - timerToSnap / fullSnapTime);
				this.SetBarProgress(pullBar, this.currentHintAmount);
				yield return null;
			}
			yield break;
		}

		[SerializeField]
		private Image hintBarImage;

		protected StatAnimator statAnimator;

		protected Amount amount;

		private string amountTextStr = string.Empty;

		private float futureAmount;

		/// <summary>
		/// Last drawn hint fraction, used as the starting point of the next pull.
		/// </summary>
		private float currentHintAmount;

		private Sprite difSprite;

		protected bool flickering;
	}
}
