/*
 * Lists a person's skills as one SkillView per configured type. Assigning Person redraws every bar
 * and resets the preview amounts. The highlight methods then dim or reveal bars with 0.3 s alpha
 * fades. HighliteMultipleSkills also sends each bar the gain and loss it should preview.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace DriftwoodIsland
{
	/// <summary>
	/// Links a skill type to the view that draws it. The list is filled in the inspector.
	/// </summary>
	[System.Serializable]
	public class SkillListItem
	{
		public SkillType type;
		public SkillView view;
	}
	public class SkillListView : BasicView
	{
		[SerializeField]
		protected List<SkillListItem> viewList;
		protected Data.Person person;

		public Data.Person Person
		{
			set
			{
				this.person = value;
				this.Refresh();
				// Snapping clears leftover preview hints immediately instead of animating them
				// away.
				SetFutureAmountsToZero(true);
			}
		}

        public void HighliteSkill(SkillType TYPE)
		{
			// A single-skill highlight always clears any previewed gains and losses first.
			SetFutureAmountsToZero();
			foreach (SkillListItem skillViewPair in viewList)
			{
				// SkillType.NULL means no filter, so every bar fades to 1. Otherwise only the
				// matching type stays at 1 and the rest fade to 0.15.
				skillViewPair.view.canvasGroup.DOFade((TYPE == SkillType.NULL || skillViewPair.type == TYPE) ? 1f : 0.15f, 0.3f);
			}
		}

		public void HighliteMultipleSkills(List<SkillModifier> skillModifiers, List<SkillModifier> negativeModifiers, SkillChangeReason skillChangeReason)
		{
			foreach (SkillListItem skillViewPair in viewList)
			{
                SkillModifier positiveSkillModifier = null;
                SkillModifier negativeSkillModifier = null;

                // Only the first modifier of each type in each list is used. Later duplicates are
                // ignored.
                foreach (SkillModifier positiveModifier in skillModifiers)
                {
                    if (positiveModifier.Type == skillViewPair.type)
                    {
                        positiveSkillModifier = positiveModifier;
                        break;
                    }
                }
                foreach (SkillModifier negativeModifier in negativeModifiers)
                {
                    if (negativeModifier.Type == skillViewPair.type)
                    {
                        negativeSkillModifier = negativeModifier;
                        break;
                    }
                }

                skillViewPair.view.canvasGroup.DOFade((positiveSkillModifier == null && negativeSkillModifier == null) ? 0.15f : 1f, 0.3f);
                // A missing modifier counts as 0. For example, a +3 gain with no loss previews 3
                // and 0.
                skillViewPair.view.SetFutureAmount(positiveSkillModifier == null ? 0 : positiveSkillModifier.Current, negativeSkillModifier == null ? 0 : negativeSkillModifier.Current);

            }
		}

		private void SetFutureAmountsToZero(bool snap = false)
		{
			foreach (SkillListItem skillViewPair in viewList)
			{
				skillViewPair.view.SetFutureAmount(0, 0, snap);
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			for (int i = 0; i < viewList.Count; i++)
			{
				SkillListItem skillViewPair = viewList[i];
				SkillView view = skillViewPair.view;
				Skill skill = person.FindSkill(viewList[i].type);
				// Turns the skill into a fill fraction, for example 3 of 12 gives 0.25. A Max of 0
				// gives 0 so there is no division by zero.
				float percentage = (skill.Max > 0f) ? skill.Current / skill.Max : 0f;
				
                int toolModifier = 0;
                if(person.Equipment.Tool != null && person.Equipment.Tool.SkillModifiers != null)
                {
                    for (int j = 0; j < person.Equipment.Tool.SkillModifiers.Count; j++)
                    {
                        SkillModifier skillModifier = person.Equipment.Tool.SkillModifiers[j];
                        if (skillModifier.Type == skillViewPair.type)
                        {
                            // Each matching tool modifier is floored before adding. For example,
                            // 1.7 and 2.2 give 1 + 2 = 3.
                            toolModifier += Mathf.FloorToInt(skillModifier.Current);
                        }
                    }
                }
                view.Change(skill, percentage, toolModifier);
			}
		}

		public override void Clear()
		{
			foreach (SkillListItem skillViewPair in viewList)
			{
				// Stops any running fade before forcing alpha back to 1, so a late tween cannot
				// dim the bar again.
				skillViewPair.view.canvasGroup.DOKill(false);
				skillViewPair.view.canvasGroup.alpha = 1;
			}
			base.Clear();
		}
	}
}
