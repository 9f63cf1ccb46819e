/*
 * Controls the steam engine button, which runs two separate timed effects, one bought with gems
 * and one earned by an ad, both stored in Collection.World. Start builds two looping bubble
 * sequences: a single "free" bubble used while the gems effect has never been created, and an
 * ads-then-gems pair otherwise. Each frame, Update turns the effect states into the animator's
 * "active" and "ready" bools and swaps between the countdown view and the bubbles. A click while
 * ready opens a popup, which leads to BeginNormal or BeginGems.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using UnityEngine;

namespace DriftwoodIsland
{
	public class TimeMashineView : BasicView
	{
		[SerializeField]
		private Animator anim;

		[SerializeField]
		private TimeStatView timeStatView;

		[SerializeField]
		private RectTransform bubbleFree;

		[SerializeField]
		private RectTransform bubbleAds;

		[SerializeField]
		private RectTransform bubbleGems;

		private int activeHash;

		private int readyHash;

		private bool active;

		private bool ready;

		private TimeSpan activeDurationGems;

		private TimeSpan cooldownDurationGems;

		private TimeSpan activeDurationAds;

		private TimeSpan cooldownDurationAds;

		private Sequence bubbleAnimFree;

		private Sequence bubbleAnimNonFree;

		/// <summary>
		/// The duration and cooldown constants are in seconds: the gems effect lasts 3600 (one
		/// hour), the ads effect 600 (ten minutes), and both have a 30-second cooldown.
		/// </summary>
		public const int STEAM_ENGINE_GEMS_PRICE = 90;

		public const int STEAM_ENGINE_NORMAL_GEMS_PRICE = 20;

		public const int STEAM_ENGINE_GEMS_DURATION = 3600;

		public const int STEAM_ENGINE_GEMS_COOLDOWN = 30;

		public const int STEAM_ENGINE_ADS_DURATION = 600;

		public const int STEAM_ENGINE_ADS_COOLDOWN = 30;

		private SteamEnginePopupView popup;

		protected override void Awake()
		{
			// A disabled object does not get Start until it is enabled, so setup waits until the
			// game is ready.
			if (!Game.IsReady)
			{
				base.gameObject.SetActive(false);
			}
		}

		protected override void Start()
		{
			this.bubbleFree.localScale = Vector3.zero;
			this.bubbleAds.localScale = Vector3.zero;
			this.bubbleGems.localScale = Vector3.zero;
			this.bubbleAnimFree = DOTween.Sequence();
			// The free cycle lasts 5 + 1.3 + 4 + 0.4 = 10.7 s. The second sequence shows the ads
			// bubble and then the gems bubble in the same pattern, for a cycle of 21.4 s.
			this.bubbleAnimFree.AppendInterval(5f);
			this.bubbleAnimFree.Append(this.bubbleFree.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
			this.bubbleAnimFree.AppendInterval(4f);
			this.bubbleAnimFree.Append(this.bubbleFree.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
			this.bubbleAnimFree.SetLoops(-1);
			// Rewind resets the sequence and pauses it, so only the one picked below is playing.
			this.bubbleAnimFree.Rewind(true);
			this.bubbleAnimNonFree = DOTween.Sequence();
			this.bubbleAnimNonFree.AppendInterval(5f);
			this.bubbleAnimNonFree.Append(this.bubbleAds.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
			this.bubbleAnimNonFree.AppendInterval(4f);
			this.bubbleAnimNonFree.Append(this.bubbleAds.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
			this.bubbleAnimNonFree.AppendInterval(5f);
			this.bubbleAnimNonFree.Append(this.bubbleGems.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
			this.bubbleAnimNonFree.AppendInterval(4f);
			this.bubbleAnimNonFree.Append(this.bubbleGems.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
			this.bubbleAnimNonFree.SetLoops(-1);
			this.bubbleAnimNonFree.Rewind(true);
			if (Collection.World.SteamEngineGems == null)
			{
				this.bubbleAnimFree.Play<Sequence>();
			}
			else
			{
				this.bubbleAnimNonFree.Play<Sequence>();
			}
			// Hashing the parameter names once avoids string lookups on every SetBool call in
			// Update.
			this.activeHash = Animator.StringToHash("active");
			this.readyHash = Animator.StringToHash("ready");
			this.activeDurationGems = TimeSpan.FromSeconds(3600.0);
			this.cooldownDurationGems = TimeSpan.FromSeconds(30.0);
			this.activeDurationAds = TimeSpan.FromSeconds(600.0);
			this.cooldownDurationAds = TimeSpan.FromSeconds(30.0);
			// Pushes the initial flags into the animator through the setters.
			this.AnimationActive = this.active;
			this.AnimationReady = this.ready;
		}

		public bool AnimationActive
		{
			get
			{
				return this.active;
			}
			set
			{
				this.active = value;
				this.anim.SetBool(this.activeHash, this.active);
			}
		}

		public bool AnimationReady
		{
			get
			{
				return this.ready;
			}
			set
			{
				this.ready = value;
				this.anim.SetBool(this.readyHash, this.ready);
			}
		}

		private void Update()
		{
			if (!Game.IsReady)
			{
				return;
			}
			if (Collection.World.SteamEngineGems == null && Collection.World.SteamEngineAds == null)
			{
				this.AnimationReady = true;
			}
			else
			{
				// Ready only when every existing effect reports ready; an effect that was never
				// created does not block it.
				bool flag = (Collection.World.SteamEngineGems == null || Collection.World.SteamEngineGems.IsReady()) && (Collection.World.SteamEngineAds == null || Collection.World.SteamEngineAds.IsReady());
				if (flag && !this.AnimationReady)
				{
					this.AnimationReady = true;
				}
				else if (Collection.World.SteamEngineGems != null && Collection.World.SteamEngineGems.IsCooldown() && !this.AnimationReady)
				{
					this.AnimationReady = false;
					// Shows the remaining cooldown, with the full cooldown passed as the total
					// span.
					this.timeStatView.SetTime(Collection.World.SteamEngineGems.CooldownEnd - Hourglass.ProjectedNow, this.cooldownDurationGems, false);
				}
				else if (Collection.World.SteamEngineAds != null && Collection.World.SteamEngineAds.IsCooldown() && !this.AnimationReady)
				{
					this.AnimationReady = false;
					this.timeStatView.SetTime(Collection.World.SteamEngineAds.CooldownEnd - Hourglass.ProjectedNow, this.cooldownDurationAds, false);
				}
				if (!Collection.World.SteamEngineGems.IsActive() && !Collection.World.SteamEngineAds.IsActive() && this.AnimationActive)
				{
					this.AnimationActive = false;
					this.AnimationReady = false;
				}
				else if (Collection.World.SteamEngineGems.IsActive())
				{
					this.timeStatView.SetTime(Collection.World.SteamEngineGems.EffectEnd - Hourglass.ProjectedNow, this.activeDurationGems, true);
					this.AnimationActive = true;
					this.AnimationReady = false;
				}
				else if (Collection.World.SteamEngineAds.IsActive())
				{
					this.timeStatView.SetTime(Collection.World.SteamEngineAds.EffectEnd - Hourglass.ProjectedNow, this.activeDurationAds, true);
					this.AnimationActive = true;
					this.AnimationReady = false;
				}
			}
			if (this.AnimationReady)
			{
				if (this.timeStatView.gameObject.activeSelf)
				{
					this.timeStatView.gameObject.SetActive(false);
				}
				// Which bubbles appear depends on whether the gems effect was ever created,
				// matching the choice made in Start.
				if (!this.bubbleFree.gameObject.activeSelf && Collection.World.SteamEngineGems == null)
				{
					this.bubbleFree.gameObject.SetActive(true);
					this.bubbleAnimFree.Play<Sequence>();
				}
				if (!this.bubbleAds.gameObject.activeSelf && !this.bubbleGems.gameObject.activeSelf && Collection.World.SteamEngineGems != null)
				{
					this.bubbleAds.gameObject.SetActive(true);
					this.bubbleGems.gameObject.SetActive(true);
					this.bubbleAnimNonFree.Play<Sequence>();
				}
			}
			else
			{
				if (this.bubbleFree.gameObject.activeSelf)
				{
					this.bubbleFree.gameObject.SetActive(false);
					// Rewinding pauses the sequence and sends it back to its 5 s lead-in, so it
					// restarts cleanly when the button next becomes ready.
					if (Collection.World.SteamEngineGems == null)
					{
						this.bubbleAnimFree.Rewind(true);
					}
				}
				if (this.bubbleGems.gameObject.activeSelf)
				{
					this.bubbleGems.gameObject.SetActive(false);
					if (Collection.World.SteamEngineGems != null)
					{
						this.bubbleAnimNonFree.Rewind(true);
					}
				}
				if (this.bubbleAds.gameObject.activeSelf)
				{
					this.bubbleAds.gameObject.SetActive(false);
				}
				if (!this.timeStatView.gameObject.activeSelf)
				{
					this.timeStatView.gameObject.SetActive(true);
				}
			}
		}

		public void OnWatchSuccess(bool success)
		{
			this.BeginNormal();
			// The popup is closed and the reference dropped, so a later call will not close it
			// again.
			if (this.popup != null)
			{
				this.popup.OnClose();
				this.popup = null;
			}
		}

		public void BeginNormal()
		{
			this.AnimationActive = true;
			this.AnimationReady = false;
			// The ads effect runs 10 minutes from now, then its 30 s cooldown starts at EffectEnd;
			// Work.Tick runs only after the effect is stored.
			Collection.World.SteamEngineAds = new TimedEffect();
			Collection.World.SteamEngineAds.EffectStart = Hourglass.ProjectedNow;
			Collection.World.SteamEngineAds.EffectEnd = Collection.World.SteamEngineAds.EffectStart.Add(this.activeDurationAds);
			Collection.World.SteamEngineAds.CooldownStart = Collection.World.SteamEngineAds.EffectEnd;
			Collection.World.SteamEngineAds.CooldownEnd = Collection.World.SteamEngineAds.CooldownStart.Add(this.cooldownDurationAds);
			Work.Tick();
		}

		public void BeginGems()
		{
			this.AnimationActive = true;
			this.AnimationReady = false;
			// Same timeline as the ads effect, but with a one-hour active span.
			Collection.World.SteamEngineGems = new TimedEffect();
			Collection.World.SteamEngineGems.EffectStart = Hourglass.ProjectedNow;
			Collection.World.SteamEngineGems.EffectEnd = Collection.World.SteamEngineGems.EffectStart.Add(this.activeDurationGems);
			Collection.World.SteamEngineGems.CooldownStart = Collection.World.SteamEngineGems.EffectEnd;
			Collection.World.SteamEngineGems.CooldownEnd = Collection.World.SteamEngineGems.CooldownStart.Add(this.cooldownDurationGems);
			Work.Tick();
		}

		public void OnClick()
		{
			if (this.AnimationReady)
			{
				// The popup is kept so OnWatchSuccess can close it after the video.
				this.popup = Game.PopupView.CreatePopupSteamEngine(this);
			}
		}
	}
}
