/*
 * Draws one skill as a coloured bar with a number and icon. It can preview a future value on a
 * second hint bar. SetFutureAmount computes that future value and either snaps the hint or starts
 * the StartPull coroutine. StartPull animates currentHintAmount and hintProgress over 0.33 s, and
 * UpdateBars and SetText read both fields each frame. Refresh picks the sprites and text style for
 * the skill type. It loads them from Collection on first use and caches them in fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland.Data;
using UnityEngine.UI;
using DG.Tweening;

namespace DriftwoodIsland
{
	public class SkillView : StatView
	{
		[SerializeField]
		protected bool showRawInstead;
		[SerializeField]
		protected ComplexFontColor textColor;
		[SerializeField]
		protected ComplexFontColor textColorFull;
		[SerializeField]
		public CanvasGroup canvasGroup;
        
        [SerializeField]
        private Skill skill;
        /// <summary>
        /// Read by GetPixelDiffTime together with targetSkill.
        /// </summary>
        public float currentSkill;
        public float targetSkill;
        private float currentHintAmount;
        private float currentHintAmountBonus;
        private float hintProgress;
        [SerializeField]
        private Sprite negativeDif;
        /// <summary>
        /// Set when clamping to Max cut the preview short. Once a pull finishes it becomes
        /// hintOverflowing, which makes SetText add a "+".
        /// </summary>
        private bool wouldHintOverflow;
        private bool hintOverflowing;

        // set from listview
		private int toolModifier;
		private float relativeSkill;

        public Skill Skill
        {
            get
            {
                return skill;
            }
            set
            {
                skill = value;
                // A new skill drops the old tool bonus, which Change and ToolModifier can set
                // again.
                toolModifier = 0;
                Refresh();
            }
        }

		public int ToolModifier
		{
			get
			{
				return toolModifier;
			}
			set
			{
				toolModifier = value;
				Refresh();
			}
		}

		public float RelativeSkill
		{
			get
			{
				return relativeSkill;
			}
			set
			{
				relativeSkill = value;
				Refresh();
			}
		}
		
		/// <summary>
		/// Sets all three values and refreshes once. Going through the three setters would refresh
		/// three times.
		/// </summary>
		public void Change(Skill skill, float relativeSkill, int toolModifier)
		{
			this.skill = skill;
			this.relativeSkill = relativeSkill;
			this.toolModifier = toolModifier;
			Refresh();
		}

		public void ChangePull(Skill skill, float relativeSkill, int toolModifier)
		{
			this.skill = skill;
			this.relativeSkill = relativeSkill;
			this.toolModifier = toolModifier;

            // Animates the main bar from empty up to Current/Max.
            this.StartCoroutine(StartPull(fullImage, 0, skill.Current / skill.Max));
		}

		public void SetFutureAmount(float positive, float negative, bool snap = false)
		{
            // Coroutines cannot start on an inactive object in Unity, so hidden views skip the
            // preview.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            if (skill == null)
            {
                return;
            }
			// Example: RawCurrent 8, Current 8, Max 10, positive 5, negative 1. The target of 12
			// clamps to 10 and futureAmount becomes 2.
			float target = skill.RawCurrent-negative+positive;
			target = Mathf.Clamp(target, 0, skill.Max);
			futureAmount = target - skill.Current;
			// Stops a pull that is still running so two coroutines never write currentHintAmount
			// at once.
			this.StopAllCoroutines();

            if (snap)
            {
                wouldHintOverflow = false;
                if (positive == 0 && negative == 0)
                {
                    SetPixelPerfectProgress(energyDifImage, 0);
                }
                else
                {
                    SetPixelPerfectProgress(energyDifImage, (skill.Current + futureAmount) / skill.Max);
                }
                // Storing the snapped hint lets the next animated preview start from where this
                // one left off.
                currentHintAmount = (skill.Current + futureAmount) / skill.Max;
            }
            else
            {
                currentHintAmountBonus = futureAmount;
                // In the example, 2 < 4, so the hint is marked as overflowing.
                wouldHintOverflow = futureAmount < (positive - negative);
                // The pull starts at the last hint value, so moving between preview targets
                // animates from the previous one.
                this.StartCoroutine(StartPull(energyDifImage, currentHintAmount, (skill.Current + futureAmount) / skill.Max));
            }
		}
		public IEnumerator StartPull(Image pullBar, float from, float to)
		{

            if(from == to)
            {
                // An equal start and end just empties the bar and leaves currentHintAmount and
                // hintProgress unchanged.
                SetBarProgress(pullBar, 0);
            }
            else
            {
                float startValue = from;
                float fullSnapTime = 0.33f;
                currentHintAmount = startValue;
                hintOverflowing = false;
                float timerToSnap = fullSnapTime;
                hintProgress = 0;
                while (timerToSnap > 0f)
                {
                    timerToSnap -= Time.deltaTime;
                    // Progress runs from 0 to 1 over the 0.33 s. With 0.11 s frames, the first
                    // step leaves 0.22 s and progress reaches 1/3.
                    hintProgress = 1 - (timerToSnap / fullSnapTime);
                    currentHintAmount = Mathf.Lerp(startValue, to, hintProgress);

                    UpdateBars(pullBar);
                    SetText();
                    yield return null;
                }
                if (wouldHintOverflow)
                {
                    hintOverflowing = true;
                }

                // Forces the exact end value, since the last frame's subtraction can stop short of
                // or overshoot zero.
                hintProgress = 1;
                currentHintAmount = to;

                UpdateBars(pullBar);
                SetText();

            }
		}

		public override void Clear()
		{
            // Makes the next animated preview start from an empty hint.
            currentHintAmount = 0;
			base.Clear();
		}

		public void UpdateBars(Image pullBar)
		{
			// A pull on the main bar moves that bar itself and hides the hint bar.
			if (pullBar == fullImage)
			{
				SetBarProgress(fullImage, currentHintAmount);
				SetBarProgress(energyDifImage, 0);
			}
            else
            {
                // Above the current fraction (or at zero), the hint bar is drawn at the hint
                // behind a full bar left at current, showing a gain. Below it, the main bar
                // shrinks to the hint and the hint bar keeps the current length with the
                // negativeDif sprite, showing a loss.
                if (currentHintAmount > skill.Current / skill.Max || currentHintAmount == 0)
                {

                    if (energyDifImage != null)
                    {
                        SetBarProgress(energyDifImage, currentHintAmount);
                        energyDifImage.overrideSprite = null;
                    }
                    SetBarProgress(fullImage, skill.Current / skill.Max);
                }
                else
                {
                    SetBarProgress(fullImage, currentHintAmount);
                    if (energyDifImage != null)
                    {
                        SetBarProgress(energyDifImage, skill.Current / skill.Max);
                        energyDifImage.overrideSprite = negativeDif;
                    }
                }
            }
		}

		private float GetPixelDiffTime()
		{
			// Works at the bar parent's pixel width. For example, at 200 px, 0.5 against 0.53
			// floors to 100 and 106 px. That is a difference of 0.03, which is under 0.06, so it
			// returns 0.5.
			int pixels = (int) fullImageParent.rect.width;
			float currentPix = Mathf.Floor(currentSkill * pixels) / pixels;
			float targetPix = Mathf.Floor(targetSkill * pixels) / pixels;
			if (Mathf.Abs(currentPix - targetPix) < 0.06)
			{
				return 0.5f;
			}
			else
			{
				return 1f;
			}
		}

        private Sprite exploreIcon;
        private Sprite exploreBar;
        private Sprite forageIcon;
        private Sprite forageBar;
        private Sprite buildIcon;
        private Sprite buildBar;
        private Sprite fightIcon;
        private Sprite fightBar;
        private float futureAmount;

		public override void Refresh()
		{
			base.Refresh();
			// A missing skill, or a zero Max or Current, shows "0" with an empty bar and skips
			// sprites and colours.
			if (skill == null || skill.Max == 0 || skill.Current == 0 )
			{
				statText.text = "0";
				fullImage.rectTransform.anchorMax = new Vector2(0, 1);
				return;
			}

			targetSkill = RelativeSkill;

			// Passing null takes the hint branch of UpdateBars, so the bars follow the current
			// hint amount.
			UpdateBars(null);
			switch (skill.Type)
			{
				case SkillType.EXPLORE:
                    // Each sprite is fetched once by id and kept in the field for later refreshes.
                    if (exploreIcon == null)
                    {
                        exploreIcon = Collection.GetIcon("exT", Collection.IconType.Id);
                    }
                    if (exploreBar == null)
                    {
                        exploreBar = Collection.GetIcon("general_bar_blue", Collection.IconType.Id);
                    }
                    textColor.style_id = "bar_blue";
					textColorFull.style_id = "bar_blue";
					iconImage.overrideSprite = exploreIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = exploreBar;
					break;
				case SkillType.FORAGE:
                    if (forageIcon == null)
                    {
                        forageIcon = Collection.GetIcon("frT", Collection.IconType.Id);
                    }
                    if (forageBar == null)
                    {
                        forageBar = Collection.GetIcon("general_bar_green", Collection.IconType.Id);
                    }
					iconImage.overrideSprite = forageIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = forageBar;
					textColor.style_id = "bar_green";
					textColorFull.style_id = "bar_green";
					break;
				case SkillType.BUILD:
                    if (buildIcon == null)
                    {
                        buildIcon = Collection.GetIcon("buT", Collection.IconType.Id);
                    }
                    if (buildBar == null)
                    {
                        buildBar = Collection.GetIcon("general_bar_yellow", Collection.IconType.Id);
                    }
					iconImage.overrideSprite = buildIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = buildBar;
					textColor.style_id = "bar_orange";
					textColorFull.style_id = "bar_orange";
					break;
				case SkillType.FIGHT:
                    if (fightIcon == null)
                    {
                        fightIcon = Collection.GetIcon("fiT", Collection.IconType.Id);
                    }
                    if (fightBar == null)
                    {
                        fightBar = Collection.GetIcon("general_bar_purple", Collection.IconType.Id);
                    }
                    iconImage.overrideSprite = fightIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = fightBar;
					textColor.style_id = "bar_red";
					textColorFull.style_id = "bar_red";
					break;
			}
			// A skill at its Max uses the full text style. Otherwise the normal style for that
			// type is used.
			statText.color = FontManager.Data.GetShaderColor(Mathf.Approximately(skill.Max,skill.Current) ? textColorFull : textColor);
			SetText();
		}

		public void SetText()
		{
			// The shown bonus grows with the pull, from 0 to the whole previewed change.
			float bonusText = Mathf.Lerp(0, currentHintAmountBonus,  hintProgress);
			// With showRawInstead the raw value is shown with no bonus. Otherwise the text shows
			// Current plus the interpolated bonus, floored.
			statText.text = Mathf.FloorToInt(showRawInstead ? skill.RawCurrent : skill.Current + bonusText).ToString();
			// The "+" is added when the raw value is above Current and raw plus the bonus passes
			// Max. It is also added when raw is at most Current and a finished pull was clamped.
			if (skill.RawCurrent > skill.Current && skill.RawCurrent + bonusText > skill.Max || skill.RawCurrent <= skill.Current && hintOverflowing)
			{
				statText.text += "<color=#110900>+";
			}

		}

	}
}
