/*
 * Runs the message-in-a-bottle button. It waits until the game is ready and the world allows
 * bottles, then loads bottle settings from a JSON value. It also starts a looping bubble
 * animation. UpdateState keeps the Ready and Active flags in step with the world's BottleEffect
 * and shows the bubble and animator only when Ready. A click while Ready opens a popup; a
 * successful rewarded video calls Begin, which counts the use and records a 4-hour effect followed
 * by an 8-hour cooldown.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
	public class RewardBottle : UIBehaviour
	{
		[SerializeField]
		private Animator anim;

		[SerializeField]
		private RectTransform bubble;

		/// <summary>
		/// Anchored X positions: 100 places the button aside for the slide-in, and -14 is where it
		/// rests once shown.
		/// </summary>
		private float shownX = -14f;

		private float hiddenX = 100f;

		private bool active;

		private bool ready;

		[HideInInspector]
		public BottleSettings bottleSettings;

		private TimeSpan activeDuration;

		private TimeSpan cooldownDuration;

		private Sequence bubbleAnim;

		[SerializeField]
		public bool overrideAvailability;

		private RectTransform rectTransform;

		private bool CheckWait()
		{
			return Game.IsReady && Collection.World.UseBottle;
		}

		/// <summary>
		/// Both visuals stay hidden until InitCoroutine has waited for the game and loaded
		/// settings.
		/// </summary>
		protected override void Awake()
		{
			this.rectTransform = (base.transform as RectTransform);
			this.anim.gameObject.SetActive(false);
			this.bubble.gameObject.SetActive(false);
		}

		protected override void Start()
		{
			base.Start();
			base.StartCoroutine(this.InitCoroutine());
		}

		private IEnumerator InitCoroutine()
		{
			yield return new WaitUntil(new Func<bool>(this.CheckWait));
			this.anim.gameObject.SetActive(true);
			this.bubble.gameObject.SetActive(true);
			// Any exception while reading or parsing, like a null parse result, falls back to 3
			// free uses at price 50.
			try
			{
				string @string = GlobalSettings.GetString("bottleSettings", null);
				BottleSettings bottleSettings = JsonUtility.FromJson<BottleSettings>(@string);
				if (bottleSettings != null)
				{
					this.bottleSettings = bottleSettings;
				}
				else
				{
					this.bottleSettings = new BottleSettings
					{
						FreeUses = 3,
						Price = 50
					};
				}
			}
			catch
			{
				this.bottleSettings = new BottleSettings
				{
					FreeUses = 3,
					Price = 50
				};
			}
			this.bubble.localScale = Vector3.zero;
			this.bubbleAnim = DOTween.Sequence();
			// One loop lasts 7 + 1.3 + 4 + 0.4 = 12.7 s: wait, elastic pop-in, hold, shrink; -1
			// repeats it forever.
			this.bubbleAnim.AppendInterval(7f);
			this.bubbleAnim.Append(this.bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
			this.bubbleAnim.AppendInterval(4f);
			this.bubbleAnim.Append(this.bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
			this.bubbleAnim.SetLoops(-1);
			this.activeDuration = new TimeSpan(4, 0, 0);
			this.cooldownDuration = new TimeSpan(8, 0, 0);
			// Runs the Active setter again so the stored flag is applied to the position.
			this.Active = this.active;
			this.Ready = this.ready;
			// Seeds Ready from current ad availability, then lets UpdateState correct it from the
			// world effect.
			this.OnVideoAvailable(AdsManager.instance.IsVideoAvailable);
		}

		public bool Active
		{
			get
			{
				return this.active;
			}
			set
			{
				this.active = value;
				if (this.active)
				{
					// An active effect moves the button to the side position at once.
					this.rectTransform.anchoredPosition = new Vector2(this.hiddenX, this.rectTransform.anchoredPosition.y);
				}
			}
		}

		public bool Ready
		{
			get
			{
				return this.ready;
			}
			set
			{
				// The setter ignores unchanged values, so the slide-in plays only on a
				// false-to-true change.
				if (value != this.ready)
				{
					this.ready = value;
					if (this.Ready)
					{
						this.rectTransform.anchoredPosition = new Vector2(this.hiddenX, this.rectTransform.anchoredPosition.y);
						// Slides from X 100 to -14 over 5 s, with snapping on so positions land on
						// whole units.
						this.rectTransform.DOAnchorPosX(this.shownX, 5f, true);
					}
				}
			}
		}

		public void OnClick()
		{
			if (this.Ready)
			{
				Game.PopupView.CreatePopupBottle(this);
			}
		}

		private void UpdateState()
		{
			// With no effect recorded yet, the bottle is always Ready. Otherwise Ready follows
			// IsReady and IsCooldown, and each state change refreshes the labor view.
			if (Collection.World.BottleEffect != null)
			{
				if (Collection.World.BottleEffect.IsReady() && !this.Ready)
				{
					Game.LaborView.Refresh();
					this.Ready = true;
				}
				else if (Collection.World.BottleEffect.IsCooldown() && this.Ready)
				{
					Game.LaborView.Refresh();
					this.Ready = false;
				}
				// This check runs after the ready check, so starting or ending the effect forces
				// Ready false within the same call.
				if (!Collection.World.BottleEffect.IsActive() && this.Active)
				{
					Game.LaborView.Refresh();
					this.Active = false;
					this.Ready = false;
				}
				else if (Collection.World.BottleEffect.IsActive() && !this.Active)
				{
					Game.LaborView.Refresh();
					this.Active = true;
					this.Ready = false;
				}
			}
			else
			{
				this.Ready = true;
			}
			// The bubble and animator are shown together exactly when Ready.
			if (this.bubble.gameObject.activeSelf != this.Ready)
			{
				this.bubble.gameObject.SetActive(this.Ready);
			}
			if (this.anim.gameObject.activeSelf != this.Ready)
			{
				this.anim.gameObject.SetActive(this.Ready);
			}
		}

		public void PlayVideo()
		{
			AdsManager.instance.ShowVideo("Bottle Screen", "Message in a bottle", new Action<bool>(this.OnVideoReward));
		}

		private void OnVideoReward(bool success)
		{
			// Only a completed video starts the effect.
			if (success)
			{
				this.Begin();
			}
		}

		private void OnVideoAvailable(bool available)
		{
			this.Ready = available;
			this.UpdateState();
		}

		public void Begin()
		{
			int value;
			// The use counter starts at 1 when no value is stored yet.
			if (Collection.TryGetInt("bottles_used", out value))
			{
				Collection.TrySetInt("bottles_used", value + 1);
			}
			else
			{
				Collection.TrySetInt("bottles_used", 1);
			}
			this.Active = true;
			this.Ready = false;
			Collection.World.BottleEffect = new TimedEffect();
			Collection.World.BottleEffect.EffectStart = Hourglass.ProjectedNow;
			// Timeline example: starting at 10:00, the effect ends at 14:00 and the cooldown runs
			// on until 22:00, 12 hours after the start.
			Collection.World.BottleEffect.EffectEnd = Collection.World.BottleEffect.EffectStart.Add(this.activeDuration);
			Collection.World.BottleEffect.CooldownStart = Collection.World.BottleEffect.EffectEnd;
			Collection.World.BottleEffect.CooldownEnd = Collection.World.BottleEffect.CooldownStart.Add(this.cooldownDuration);
			this.UpdateState();
			Game.LaborView.Refresh();
		}
	}
}
