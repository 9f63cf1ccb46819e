/*
 * Drives the forage handle panel: it shows a forage location's amount, countdown and rush button,
 * and lists what its current item grants as a column of stat rows. Init creates the shared stat
 * views that OnModelChange and Update rely on. OnModelChange rebuilds the changeable rows for the
 * new model and picks which fixed stats show. Refresh and OnPersonCardHover feed a projected
 * amount built from FORAGE skill, while Update runs every frame to toggle the rush button and keep
 * the timer current. A rush starts particles and subscribes RushEnded, which stops them and
 * refreshes.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace DriftwoodIsland
{
	public class ForageHandleView : HorizontalHandleView<Forage>
	{
		TimeStatView timeStatView;
		AmountStatView amountStatView;

		[SerializeField]
		TextMeshProUGUI handleTitle;
		[SerializeField]
		ParticleSystem rushParticleSystem;
		[SerializeField]
		ParticleSystem rushEndParticleSystem;

		/// <summary>
		/// Presses are ignored when there is no model or the amount is already full.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			if (model == null)
			{
				return;
			}

			if (model.Amount.IsFull())
			{
				return;
			}

			base.OnPointerDown(eventData);
		}


		public override void Init()
		{
			base.Init();
			// Each stat view is created only once, guarded by the null check, but it is
			// re-initialised on every Init.
			if (amountStatView == null)
			{
				amountStatView = mainStats.Add<AmountStatView>();
				amountStatView.CanAnimate = true;
				amountStatView.ShowCurrent = true;
				amountStatView.ShowMax = true;
				amountStatView.ShowSign = false;
				amountStatView.FullSprite = Game.ForageView.FullSprite;
				amountStatView.DifSprite = Game.ForageView.DifSprite;
				amountStatView.IconSprite = Game.ForageView.IconSprite;
			}

			if (timeStatView == null)
			{
				timeStatView = mainStats.Add<TimeStatView>();
				timeStatView.FullSprite = Game.ForageView.FullSprite;
			}

			if (rushButton == null)
			{
				rushButton = mainStats.Add<RushStatView>();
			}

			amountStatView.Init();
			timeStatView.Init();
			rushButton.Init();


			if (handleTitle != null)
			{
				// The title is parked at y 15 and hidden; ShowHandleTitle and HideHandleTitle
				// tween it between this spot and y -2.
				handleTitle.rectTransform.anchoredPosition = new Vector2(0, 15);
				handleTitle.gameObject.SetActive(false);
			}
		}

		public void ShowHandleTitle()
		{
			if (handleTitle == null)
			{
				return;
			}
			handleTitle.gameObject.SetActive(true);
			// Killing the running tween first lets a show interrupt a half-finished hide, and the
			// reverse, so the two tweens never run on the title at the same time.
			handleTitle.rectTransform.DOKill();
			handleTitle.rectTransform.DOAnchorPosY(-2, 0.3f).SetDelay(0.7f).SetEase(Ease.OutBack);
		}

		public void HideHandleTitle()
		{
			if (handleTitle == null)
			{
				return;
			}
			handleTitle.rectTransform.DOKill();
			// Deactivation waits for the slide-out to finish, so the title stays visible while it
			// moves.
			handleTitle.rectTransform.DOAnchorPosY(15, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
				handleTitle.gameObject.SetActive(false);
			});
		}

		public override void Refresh()
		{
			base.Refresh();
			if (amountStatView != null && model != null && model.Amount != null)
			{
				amountStatView.Amount = model.Amount;
				// The projected amount adds the summed FORAGE skill of the people already
				// assigned.
				amountStatView.SetFutureAmount(GetCurrentModelAssignmentBonus());
			}
		}

		public override void OnPersonCardHover(Person p)
		{
			if (amountStatView == null || !amountStatView.IsActive())
			{
				return;
			}

			// Adds the hovered person's FORAGE skill on top of the assigned bonus and flickers
			// only when that skill is non-zero. With assigned skills 2 and 3 and a hovered person
			// at 4, the projection is 9; a null person gives 5 with no flicker.
			var skill = 0f;
			if (p != null)
			{
				var findskill = p.FindSkill( SkillType.FORAGE );
				if (findskill != null)
					skill = findskill.Current;
			}

			amountStatView.SetFlickering(skill != 0);
			amountStatView.SetFutureAmount(GetCurrentModelAssignmentBonus() + skill);
		}

		public override void OnModelChange()
		{
			base.OnModelChange();
			if (model == null)
			{
				return;
			}

			// Rows from the previous model are cleared before the new set is built.
			if (changableStats != null)
			{
				changableStats.Clear();
			}

			int modifierCount = 0;
			bool hasModifiers = false;
			timeStatView.ResetTickTime();
			if (model.ItemAmount != null && model.ItemAmount.Item != null)
			{

				// A Resource item gets a single gain row showing its item amount.
				if (model.ItemAmount.Item is Resource)
				{
					modifierCount = 1;
					handleTitle.text = string.Format("<i><b><sprite name=frT></b></i><space=3>{0}", Localization.Get(141));
					var itemAmountStatView = changableStats.Add<ItemAmountStatView>();
					itemAmountStatView.Init();
					itemAmountStatView.transform.SetAsFirstSibling();
					itemAmountStatView.Type = ChangeType.Gain;
					itemAmountStatView.ShowCurrent = true;
					itemAmountStatView.ShowMax = false;
					itemAmountStatView.ShowSign = true;
					itemAmountStatView.CanAnimate = true;
					itemAmountStatView.ItemAmount = model.ItemAmount;
					hasModifiers = true;
				}

				if (model.ItemAmount.Item is Buff)
				{
					handleTitle.text = Localization.Get(188);
					Buff buff = model.ItemAmount.Item as Buff;
					modifierCount = buff.Modifiers.Count;
					// Walking the modifiers backwards while moving each new row to the front
					// leaves the rows in list order: for [A, B], B goes to the front first and
					// then A lands ahead of it. Only skill and energy modifiers get rows.
					for (var j = modifierCount - 1; j >= 0; --j)
					{
						if (buff.Modifiers[j] is SkillModifier) {
							hasModifiers = true;
							var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
							skillModifierStatView.Init();
							skillModifierStatView.transform.SetAsFirstSibling();
							skillModifierStatView.ShowCurrent = true;
							skillModifierStatView.ShowMax = false;
							skillModifierStatView.ShowSign = true;
							skillModifierStatView.CanAnimate = true;
							skillModifierStatView.SkillModifier = buff.Modifiers[j] as SkillModifier;
						} else if (buff.Modifiers[j] is EnergyModifier) {
							hasModifiers = true;
							var energyModifierStatView = changableStats.Add<EnergyModifierStatView>();
							energyModifierStatView.Init();
							energyModifierStatView.transform.SetAsFirstSibling();
							energyModifierStatView.ShowCurrent = true;
							energyModifierStatView.ShowMax = false;
							energyModifierStatView.ShowSign = true;
							energyModifierStatView.CanAnimate = true;
							energyModifierStatView.EnergyModifier = buff.Modifiers[j] as EnergyModifier;
						}
					}

				}
				// Tools and hats list only their skill modifiers, using the same backward walk to
				// keep list order.
				if (model.ItemAmount.Item is Tool)
				{
					handleTitle.text = Localization.Get(187);
					Tool tool = model.ItemAmount.Item as Tool;
					modifierCount = tool.SkillModifiers.Count;
					for (var j = modifierCount - 1; j >= 0; --j)
					{
						hasModifiers = true;
						var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
						skillModifierStatView.transform.SetAsFirstSibling();
						skillModifierStatView.ShowCurrent = true;
						skillModifierStatView.ShowMax = false;
						skillModifierStatView.ShowSign = true;
						skillModifierStatView.CanAnimate = true;
						skillModifierStatView.SkillModifier = tool.SkillModifiers[j] as SkillModifier;
					}
				}

				if (model.ItemAmount.Item is Hat)
				{
					handleTitle.text = Localization.Get(187);
					Hat hat = model.ItemAmount.Item as Hat;
					modifierCount = hat.SkillModifiers.Count;
					for (var j = modifierCount - 1; j >= 0; --j)
					{
						hasModifiers = true;
						var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
						skillModifierStatView.transform.SetAsFirstSibling();
						skillModifierStatView.ShowCurrent = true;
						skillModifierStatView.ShowMax = false;
						skillModifierStatView.ShowSign = true;
						skillModifierStatView.CanAnimate = true;
						skillModifierStatView.SkillModifier = hat.SkillModifiers[j] as SkillModifier;
					}
				}
			}

			// Once any row exists, a gain title is placed above the rows and a spacer below them.
			if (hasModifiers)
			{
				var gainTitleStatView = changableStats.Add<GainTitleStatView>();
				gainTitleStatView.transform.SetAsFirstSibling();

				var spacer = changableStats.Add<SpacerStatView>();
				spacer.transform.SetAsLastSibling();
			}

			// Resource items show both amount and timer, while tools, buffs and hats hide both;
			// with no item, the amount is hidden and only the timer shows.
			if (model.ItemAmount != null && model.ItemAmount.Item != null)
			{
				if (model.ItemAmount.Item is Resource)
				{
					if (!amountStatView.gameObject.activeSelf)
					{
						amountStatView.gameObject.SetActive(true);
						timeStatView.gameObject.SetActive(true);
					}
				}

				if (model.ItemAmount.Item is Tool || model.ItemAmount.Item is Buff || model.ItemAmount.Item is Hat)
				{
					if (amountStatView.gameObject.activeSelf || timeStatView.gameObject.activeSelf)
					{
						amountStatView.gameObject.SetActive(false);
						timeStatView.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				amountStatView.gameObject.SetActive(false);
				timeStatView.gameObject.SetActive(true);
			}

			Image simpleIconShadow = iconShadow;
			// Icon and shadow share one sprite, and each is resized to that sprite's native size.
			Sprite iconSprite = Collection.GetIcon(model.IconInfo.IconId, Collection.IconType.Id);
			icon.sprite = iconSprite; 
			simpleIconShadow.sprite = iconSprite;
			DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
			timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive());

			// Amount, timer and rush button are moved to the end of their parent in that order.
			amountStatView.transform.SetAsLastSibling();
			timeStatView.transform.SetAsLastSibling();
			if (rushButton) {
				rushButton.transform.SetAsLastSibling();
			}

			Game.ForageView.UpdateTags();
		}

		protected override void OnRush(ItemModifier itemModifier)
		{
			// RushEnded is subscribed here and runs when the timer's rush ends.
			timeStatView.RushEnd += RushEnded;
			timeStatView.Rush();

			var em = rushParticleSystem.emission;
			em.enabled = true;
			rushParticleSystem.Play();

			base.OnRush(itemModifier);
		}

		protected void RushEnded()
		{
			// Disabling emission stops new particles while the end burst plays; Refresh then
			// redraws the amount.
			var em = rushParticleSystem.emission;
			em.enabled = false;
			rushEndParticleSystem.Play();
			Refresh();
		}

		public override bool IsRushing()
		{
			return timeStatView.Rushing;
		}

		public override void Clear()
		{
			base.Clear();
		}

		protected override void Update()
		{
			if (model == null || rushButton == null)
			{
				return;
			}
			// The rush button shows only while the model is busy working and has either no item or
			// a Resource item. Checking shown first means Show and Hide are called only when the
			// state changes.
			if (model.ItemAmount == null || model.ItemAmount.Item == null || (model.ItemAmount != null && model.ItemAmount.Item != null && model.ItemAmount.Item is Resource))
			{
				if (model.IsBusyWorking())
				{
					if (!rushButton.shown)
					{
						rushButton.Show();
					}
				}
				else
				{
					if (rushButton.shown)
					{
						rushButton.Hide();
					}
				}
			}
			else
			{
				if (rushButton.shown)
				{
					rushButton.Hide();
				}
			}
			// The timer is set every frame from the projected countdown and duration, with a flag
			// that is true when either SteamEngineGems or SteamEngineAds is active.
			timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive());
		}

		/// <summary>
		/// Sums current FORAGE skill over the people assigned to Game.ForageView's current model.
		/// It returns 0 when there is no model, assignment or people list, and people without that
		/// skill add nothing.
		/// </summary>
		float GetCurrentModelAssignmentBonus()
		{
			float skill = 0;

			if (Game.ForageView.CurrentModel == null)
			{
				return skill;
			}

			if (Game.ForageView.CurrentModel.Assignment == null)
			{
				return skill;
			}

			if (Game.ForageView.CurrentModel.Assignment != null && Game.ForageView.CurrentModel.Assignment.People != null)
			{
				foreach (Person p in Game.ForageView.CurrentModel.Assignment.People)
				{
					var skillP = p.FindSkill(SkillType.FORAGE);
					if (skillP != null)
					{

						skill += skillP.Current;
					}
				}
			}
			return skill;
		}
	}
}
