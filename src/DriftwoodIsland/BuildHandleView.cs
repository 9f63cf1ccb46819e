using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using TMPro;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    ///<summary>
    ///<para>The class <c>BuildHandleView</c> is a view that handles the display of <c>Build</c> objects in the expanded view.</para>
    ///<para>It inherits from <c>HorizontalHandleView<Build></c>.</para>
    ///<see><paramref name="HorizontalHandleView<Build>"/></see>
    ///<para>This view has a set of sub-views that handles the specifications of a build.</para>
    ///<para>They are <c>CostTitleStatView</c>, <c>AmountStatView</c>, <c>TimeStatView</c> and <c>ItemAmountStatView</c>.</para>
    ///<see><paramref name="CostTitleStatView"/></see>
    ///<see><paramref name="AmountStatView"/></see>
    ///<see><paramref name="TimeStatView"/></see>
    ///<see><paramref name="ItemAmountStatView"/></see>
    ///</summary>
    public class BuildHandleView : HorizontalHandleView<Build>
    {
        [SerializeField] protected LocationPartsView locationPartsView; /// <value><c>locationPartsView</c> is a <c>LocationPartsView</c> that will display the state of a build reconstruction.</value>
        [SerializeField] protected RectTransform medal; /// <value><c>medal</c> is a <c>RectTransform</c> that will contain the build medal if it has been completed.</value>
        [SerializeField] protected RectTransform statsRectTransform; /// <value><c>statsRectTransform</c> is a <c>RectTransform</c> that will contain the build stats.</value>
		protected AmountStatView amountView; /// <value><c>amountView</c> is a <c>AmountStatView</c> object that will display the build completion progress and display the worker contribution.</value>
		protected TimeStatView timeStatView; /// <value><c>timeStatView</c> is a <c>TimeStatView</c> object that will display the build completion time remaining.</value>
		private CostTitleStatView title; /// <value><c>title</c> is a <c>CostTitleStatView</c> object that will display the build cost title.</value>
        [SerializeField] private TextMeshProUGUI handleTitle; /// <value><c>handleTitle</c> is a <c>TextMeshProUGUI</c> that will display below the build view in the expanded state to give more informations.</value>

		[SerializeField] private ParticleSystem rushParticleSystem;
		[SerializeField] private ParticleSystem rushEndParticleSystem;

		///<summary>
		///Default constructor that create a new build stat view handle.
		///</summary>
		public BuildHandleView()
		{
		}

		///<summary>
		///Initialize of the view.
		///</summary>
		public override void Init()
		{
			base.Init();

			// The sub-views are created only on the first Init; later calls reuse them.
			if(amountView == null)
			{
				amountView = mainStats.Add<AmountStatView>();
				amountView.CanAnimate = true;
                amountView.ShowCurrent = true;
                amountView.ShowMax = true;
                amountView.ShowSign = false;
                amountView.useDoneWhenFull = true;
                // The preview starts from the BUILD skill of the people assigned to the selected
                // build.
                amountView.SetFutureAmount(GetCurrentModelAssignmentBonus());
            }

			if(timeStatView == null)
			{
				timeStatView = mainStats.Add<TimeStatView>();
			}

			if(rushButton == null)
			{
				rushButton = mainStats.Add<RushStatView>();
			}

			title = mainStats.Add<CostTitleStatView>();
			title.gameObject.SetActive(false);

			amountView.Init();
			timeStatView.Init();
			rushButton.Init();

			if(handleTitle != null)
			{
				handleTitle.rectTransform.anchoredPosition = new Vector2(0, -15);
				handleTitle.gameObject.SetActive(false);
			}
		}

		public void ShowHandleTitle()
		{
			if(handleTitle == null)
				return;
			
			handleTitle.gameObject.SetActive(true);
			// Any running title tween is killed first, so an earlier show or hide cannot finish
			// later and override this one.
			DOTween.Kill(handleTitle.rectTransform);
			// Shown after 0.7 s by sliding up from -15 to 2; HideHandleTitle slides it back and
			// deactivates it when the tween completes.
			handleTitle.rectTransform.DOAnchorPosY(2, 0.3f).SetDelay(0.7f).SetEase(Ease.OutBack);
		}

		public void HideHandleTitle()
		{
			if(handleTitle == null)
				return;
				
			DOTween.Kill(handleTitle.rectTransform);
			handleTitle.rectTransform.DOAnchorPosY(-15, 0.3f).SetEase(Ease.InBack).OnComplete(() => handleTitle.gameObject.SetActive(false));
		}

		protected override void OnRush(ItemModifier itemModifier)
		{
			// RushEnded turns off the rush emission, plays the end burst and refreshes the handle.
			timeStatView.RushEnd += RushEnded;
			timeStatView.Rush();

			ParticleSystem.EmissionModule module = rushParticleSystem.emission;
            module.enabled = true;
			rushParticleSystem.Play();

			base.OnRush(itemModifier);
        }

        protected void RushEnded()
		{
			ParticleSystem.EmissionModule module = rushParticleSystem.emission;
			module.enabled = false;
			rushEndParticleSystem.Play();
			Refresh();
		}

		public override bool IsRushing()
		{
			return timeStatView.Rushing;
		}

		///<summary>
		///Refresh the view display. It will display the result of <c>Build</c> requiredment.
		///See <paramref name="CostTitleStatView"/> and <paramref name="ItemAmountStatView"/>
		///</summary>
		public override void Refresh()
		{
			if(model == null)
				return;

			base.Refresh();

			if(amountView != null)
			{
				amountView.Amount = model.Amount;
				amountView.IconSprite = Game.BuildView.IconSprite;
				amountView.FullSprite = Game.BuildView.FullSprite;
				amountView.DifSprite = Game.BuildView.DifSprite;
				amountView.SetFutureAmount(GetCurrentModelAssignmentBonus());
			}

			// Icon and shadow share the sprite; the shadow is visible only once the build is
			// complete.
			Image i = iconShadow;
			Sprite s = Collection.GetIcon(model, Collection.IconType.Id);
			icon.sprite = s;
			i.sprite = s;
			DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);

			// Time remaining before the end of the build.
			timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineAds.IsActive() || Collection.World.SteamEngineGems.IsActive());
			timeStatView.FullSprite = Game.BuildView.FullSprite;


			locationPartsView.Parts = model.Parts;
			// Check if the build is finish to switch to the medal visual.
			if(model.Amount.IsFull())
			{
				if(statsRectTransform.gameObject.activeSelf)
				{
					statsRectTransform.gameObject.SetActive(false);
				}

				if(!medal.gameObject.activeSelf)
				{
					medal.gameObject.SetActive(true);
				}

				if(!iconShadow.gameObject.activeSelf)
				{
					iconShadow.gameObject.SetActive(true);
				}
			}
			else
			{
				if(!statsRectTransform.gameObject.activeSelf)
				{
					statsRectTransform.gameObject.SetActive(true);
				}

				if(medal.gameObject.activeSelf)
				{
					medal.gameObject.SetActive(false);
				}

				if(iconShadow.gameObject.activeSelf)
				{
					iconShadow.gameObject.SetActive(false);
				}
			}

			// Keeps the rush button last among the stats.
			if(rushButton != null) {
				rushButton.transform.SetAsLastSibling();
			}

            UpdateResources();
		}

		public override void OnModelChange()
		{
			base.OnModelChange();

			if(model == null)
			{
				return;
			}
			timeStatView.ResetTickTime();

		}

		///<summary>
		///<para>An update of all the resources needed to complete this build.</para>
		///</summary>
		protected virtual void UpdateResources()
		{
			// Zero when there is no model, no cost, or the cost is paid. The title shows only for
			// one or two cost items.
			int amount = model != null && model.Cost != null && !model.IsPayed() ? model.Cost.Count : 0;
			title.gameObject.SetActive(amount > 0 && amount < 3);

			// Surplus rows are removed from the front. Example: four rows and two costs remove
			// index 0 twice, then reuse the two remaining rows.
			while(changableStats.Count > amount)
			{
				changableStats.Remove(0);
			}

			if(amount == 0)
			{
				return;
			}


			int current = changableStats.Count;
			ItemAmountStatView subView = null;

			if(!model.IsPayed())
			{
				for(int i = 0; i < amount; i++)
				{
					if(i < current)
					{
						subView = changableStats.Get<ItemAmountStatView>(i);
					}
					else
					{
						subView = changableStats.Add<ItemAmountStatView>();
					}

					subView.Type = ChangeType.Cost;
					subView.ItemAmount = model.Cost[i];
				}
			}
		}

		public override void OnPersonCardHover(Person p)
		{
			if(amountView == null || !amountView.IsActive())
				return;

			// A null person or one without BUILD skill clears the flicker and shows only the
			// assigned bonus; otherwise that person's skill is added to the preview.
			float hoveredValue = 0;

			if(p != null)
            {
				Skill skill = p.FindSkill(SkillType.BUILD);
				if(skill != null) {hoveredValue = skill.Current;}
			}

			amountView.SetFlickering(hoveredValue != 0);

			amountView.SetFutureAmount(GetCurrentModelAssignmentBonus() + hoveredValue);
		}

		protected override void Update()
		{
			if(model == null)
			{
				return;
			}
			base.Update();


			// Time remaining before the end of the build.
			timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive());
		}

		///<summary>
		///Clear the view and all sub-views.
		///</summary>
		public override void Clear()
		{
		}

        /// <summary>
        /// Reads the dial's selected model, not this handle's model. No selection or no assignment
        /// gives 0, and people without a BUILD skill add nothing.
        /// </summary>
        private float GetCurrentModelAssignmentBonus()
        {
			float value = 0f;
			if(Game.BuildView.CurrentModel == null) { return value; }
			if(Game.BuildView.CurrentModel.Assignment == null) { return value; }

			if(Game.BuildView.CurrentModel.Assignment != null && Game.BuildView.CurrentModel.Assignment.People != null)
			{
				foreach(Person p in Game.BuildView.CurrentModel.Assignment.People)
				{
					Skill skill = p.FindSkill(SkillType.BUILD);
					if(skill != null) {value += skill.Current;}
				}
			}

			return value;
        }
	}
}
