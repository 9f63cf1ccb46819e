/*
 * Shows one forage location in a side list: a name, an icon, the current and maximum amount with a
 * countdown, and a list of what gathering yields. Init adds the amount and time stat views and
 * subscribes to button clicks and language updates; Clear unsubscribes and drops those views.
 * OnModelChange must run after Init because it writes into those views. It sets the icons and
 * rebuilds the gain list from the reward item's type. Refresh pushes the live amount, the forage
 * bonus of the assigned people and the timer, then swaps between the selected and normal visuals.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland {
    public class ForageView : SideLocationView<Forage> {
        protected AmountStatView amountStatView;
        protected TimeStatView timeStatView;

        // ---------------------------------------------------------------------
        // Methods
        // ---------------------------------------------------------------------
        public override void Init() {
            // Clear runs first, so listeners are not doubled and both stat view fields are null.
            // The checks below therefore add new amount and time views on every Init.
            Clear();

            base.Init();

            if (amountStatView == null) {
                amountStatView = mainStats.Add<AmountStatView>();
                amountStatView.ShowCurrent = true;
                amountStatView.ShowMax = true;
                amountStatView.ShowSign = false;
                amountStatView.CanAnimate = true;
                amountStatView.FullSprite = fullSprite;
            }

            if (timeStatView == null) {
                timeStatView = mainStats.Add<TimeStatView>();
                timeStatView.CanAnimate = true;
                timeStatView.Init();
            }

            amountStatView.Init();
            timeStatView.Init();

            GetComponent<Button>().onClick.AddListener(SelectThis);

            // Removing before adding keeps exactly one subscription even if Init runs again.
            Localization.OnUpdate.RemoveListener(OnUpdateLanguage);
            Localization.OnUpdate.AddListener(OnUpdateLanguage);
        }

        public void SelectThis() {
            // Used by the button's onClick. The overload below takes pointer data but does not
            // read it.
            SelectThis(null);
        }

        public void SelectThis(PointerEventData data) {
            if (!Game.Instance.TutorialCanSelect(model.Id)) {
                return;
            }

            // Read before Select and Focus, so the closing decision uses the tutorial state at the
            // moment of the tap.
            bool isTutorial = Game.Instance.IsTutorialActive;

            Game.ForageView.Select(this);
            Game.ForageView.Focus(this);

            if (isTutorial) {
                Game.ForageView.Close();
            }
        }

        protected virtual void OnUpdateLanguage() {
            if (model == null) {
                return;
            }

            // Only a location with no Generated text and a nonzero title id re-reads its title
            // from Localization; any other keeps its stored title.
            if (string.IsNullOrEmpty(model.Generated)) {
                if (model.DescriptionInfo.TitleId != 0) {
                    model.DescriptionInfo.Title = Localization.Get(model.DescriptionInfo.TitleId);
                }
            }

            // The title is framed by a decorative TextMeshPro sprite on each side. nobr keeps each
            // sprite together with its space when the text wraps.
            nameTxt.text = string.Format("<nobr><i><b><sprite name=\"general_scrollbar_detail2\"></b></i> </nobr>{0}<nobr> <i><b><sprite name=\"general_scrollbar_detail2\"></b></i></nobr>", model.DescriptionInfo.Title);
        }

        public override void OnModelChange() {
            if (model == null) {
                return;
            }

            amountStatView.FullSprite = Game.ForageView.FullSprite;
            amountStatView.DifSprite = Game.ForageView.DifSprite;
            amountStatView.IconSprite = Game.ForageView.IconSprite;
            timeStatView.FullSprite = Game.ForageView.FullSprite;
            // One icon sprite feeds the main icon and both shadow images. Each image is sized to
            // the sprite's pixel rect, so a 64x48 sprite gives 64x48 images.
            iconShadowActive.sprite = iconShadowNormal.sprite = icon.sprite = Collection.GetIcon<string>(model.IconInfo.IconId, Collection.IconType.Id);

            iconShadowActive.rectTransform.sizeDelta = new Vector2(iconShadowActive.sprite.rect.width, iconShadowActive.sprite.rect.height);
            iconShadowNormal.rectTransform.sizeDelta = new Vector2(iconShadowNormal.sprite.rect.width, iconShadowNormal.sprite.rect.height);
            icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);

            OnUpdateLanguage();

            base.OnModelChange();
            
            // A resource reward shows the amount and the timer, while tool, buff and hat rewards
            // hide both. With no reward item, the amount is hidden but the timer is shown.
            if (model.ItemAmount != null && model.ItemAmount.Item != null) {
                if (model.ItemAmount.Item is Resource && !amountStatView.gameObject.activeSelf) {
                    amountStatView.gameObject.SetActive(true);
                    timeStatView.gameObject.SetActive(true);
                }
                
                if ((model.ItemAmount.Item is Tool || model.ItemAmount.Item is Buff || model.ItemAmount.Item is Hat) 
                    && amountStatView.gameObject.activeSelf) {
                    amountStatView.gameObject.SetActive(false);
                    timeStatView.gameObject.SetActive(false);
                }
            } else {
                amountStatView.gameObject.SetActive(false);
                timeStatView.gameObject.SetActive(true);
            }
            
            // The gain list is rebuilt from scratch on every model change.
            changableStats.Clear();
            int num = 0;
            bool hasGained = false;

            if (model.ItemAmount != null && model.ItemAmount.Item != null) {
                if (model.ItemAmount.Item is Resource) {
                    num = 1;
                    hasGained = true;
                    var resourceStatView = changableStats.Add<ItemAmountStatView>();
                    resourceStatView.Init();
                    // Each entry moves to the first sibling, so an entry added later sits above
                    // the ones added before it.
                    resourceStatView.transform.SetAsFirstSibling();
                    resourceStatView.Type = ChangeType.Gain;
                    resourceStatView.ShowCurrent = true;
                    resourceStatView.ShowMax = false;
                    resourceStatView.ShowSign = true;
                    resourceStatView.CanAnimate = true;
                    resourceStatView.ItemAmount = model.ItemAmount;
                }

                if (model.ItemAmount.Item is Buff) {
                    var buff = model.ItemAmount.Item as Buff;
                    num = buff.Modifiers.Count;

                    // Modifiers are walked from last to first and each one is pushed to the front,
                    // so the screen order matches the list order. For [A, B], B is added first and
                    // then A, leaving A on top. Modifier types other than skill and energy get no
                    // view.
                    for (int i = num - 1; i >= 0; i--) {
                        if (buff.Modifiers[i] is SkillModifier) {
                            hasGained = true;
                        
                            var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
                            skillModifierStatView.Init();
                            skillModifierStatView.transform.SetAsFirstSibling();
                            skillModifierStatView.ShowCurrent = true;
                            skillModifierStatView.ShowMax = false;
                            skillModifierStatView.ShowSign = true;
                            skillModifierStatView.CanAnimate = true;
                            skillModifierStatView.SkillModifier = buff.Modifiers[i] as SkillModifier;
                        } else if (buff.Modifiers[i] is EnergyModifier) {
                            hasGained = true;
                            
                            var energyModifierStatView = changableStats.Add<EnergyModifierStatView>();
                            energyModifierStatView.Init();
                            energyModifierStatView.transform.SetAsFirstSibling();
                            energyModifierStatView.ShowCurrent = true;
                            energyModifierStatView.ShowMax = false;
                            energyModifierStatView.ShowSign = true;
                            energyModifierStatView.CanAnimate = true;
                            energyModifierStatView.EnergyModifier = buff.Modifiers[i] as EnergyModifier;
                        }
                    }
                }

                if (model.ItemAmount.Item is Tool) {
                    var tool = model.ItemAmount.Item as Tool;
                    num = tool.SkillModifiers.Count;

                    // One view per tool skill modifier; the reverse walk keeps them in list order
                    // on screen.
                    for (int i = num - 1; i >= 0; i--) {
                        hasGained = true;
                        var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
                        skillModifierStatView.transform.SetAsFirstSibling();
                        skillModifierStatView.ShowCurrent = true;
                        skillModifierStatView.ShowMax = false;
                        skillModifierStatView.ShowSign = true;
                        skillModifierStatView.CanAnimate = true;
                        skillModifierStatView.SkillModifier= tool.SkillModifiers[i];
                    }
                }

                if (model.ItemAmount.Item is Hat) {
                    var hat = model.ItemAmount.Item as Hat;
                    num = hat.SkillModifiers.Count;
                    // The same reverse walk as for tools, applied to the hat's skill modifiers.
                    for (int i = num - 1; i >= 0; i--) {
                        hasGained = true;

                        var skillModifierStatView = changableStats.Add<SkillModifierStatView>();
                        skillModifierStatView.transform.SetAsFirstSibling();
                        skillModifierStatView.ShowCurrent = true;
                        skillModifierStatView.ShowMax = false;
                        skillModifierStatView.ShowSign = true;
                        skillModifierStatView.CanAnimate = true;
                        skillModifierStatView.SkillModifier = hat.SkillModifiers[i];
                    }
                }
            }

            // When any gain entry was added, a title goes on top of the entries and a spacer at
            // the bottom.
            if (hasGained) {
                var gainTitleStatView = changableStats.Add<GainTitleStatView>();
                gainTitleStatView.transform.SetAsFirstSibling();
                var spacerStatView = changableStats.Add<SpacerStatView>();
                spacerStatView.transform.SetAsLastSibling();
            }

            // The amount and timer views are moved to the end of their own container.
            amountStatView.transform.SetAsLastSibling();
            timeStatView.transform.SetAsLastSibling();
        }

        public override void Refresh() {
            base.Refresh();

            amountStatView.Amount = model.Amount;

            // The projected gain is the summed forage skill of the assigned people. The timer is
            // told whether either steam engine boost is active.
            amountStatView.SetFutureAmount(GetCurrentModelAssignmentBonus());
            timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive());

            if (selected) {
                iconShadowActive.enabled = true;
                iconShadowNormal.enabled = false;
                backSelected.gameObject.SetActive(true);
                backNormal.gameObject.SetActive(false);
            } else {
                iconShadowActive.enabled = false;
                iconShadowNormal.enabled = true;
                backSelected.gameObject.SetActive(false);
                backNormal.gameObject.SetActive(true);
            }
        }

        public override void Clear() {
            GetComponent<Button>().onClick.RemoveListener(SelectThis);
            Localization.OnUpdate.RemoveListener(OnUpdateLanguage);
            // With these nulled, the next Init creates fresh stat views.
            amountStatView = null;
            timeStatView = null;

            base.Clear();
        }

        // Returns the sum of the forage skill of all people assigned to the model
        private float GetCurrentModelAssignmentBonus() {
            // Returns 0 when there is no model, assignment or people list. For example, two people
            // with forage 1.5 and 2 give 3.5.
            var returnAmount = 0f;

            if (model == null) {
                return returnAmount;
            }

            if (model.Assignment == null) {
                return returnAmount;
            }

            if (model.Assignment != null && model.Assignment.People != null) {
                foreach (var person in model.Assignment.People) {
                    returnAmount += person.FindSkill(SkillType.FORAGE).Current;
                }
            }

            return returnAmount;
        }

    }
}
