/*
 * Renders one person card and turns pointer input on it into drag callbacks. Down, up and drag
 * events go to the assigned onDown/onUp/onDrag delegates only while the tutorial allows deploying
 * this person. Init spawns a pooled character view and subscribes to localization updates. Clear
 * undoes both, so the two must be called in pairs. Refresh fills in the name, energy and skills.
 * While a drag hovers a location, SetPotentialDrop tells the skill list which skills that location
 * would use. It can also ask the list to preview the skill changes from an item there.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using UnityEngine.Events;
namespace DriftwoodIsland
{
	public class PersonView : ContainerView<Person>, IPointerDownHandler, IPointerUpHandler, IDragHandler, IDropHandler, IPointerClickHandler
	{
		/// <summary>
		/// Effect objects that OnModelChange switches off each time the card gets a new person.
		/// </summary>
		[SerializeField]
		private List<GameObject> effects;

		[SerializeField]
		private Image back;
		[SerializeField]
		private TextMeshProUGUI personName;
		[SerializeField]
		private RectTransform characterContainer;
		[SerializeField]
		private EnergyView energyView;
		[SerializeField]
		private SkillListView skillListView;

		[SerializeField]
		private Animation _animation;

		public Vector3 dragVelocity;
        public RectTransform rectTransform;
        public UnityAction<PointerEventData, PersonView> onDrag;
        public UnityAction<PointerEventData, PersonView> onUp;
        public UnityAction<PointerEventData, PersonView> onDown;

        private CharacterView characterView;
        /// <summary>
        /// The location last passed to SetPotentialDrop. A repeat call with the same value is
        /// ignored.
        /// </summary>
        private Data.Location _potentialDropLocation;

        public CharacterView CharacterView
        {
            get
            {
                return characterView;
            }
        }

		public void OnPointerDown(PointerEventData eventData)
		{
            // Input is swallowed while the tutorial forbids deploying this person. In that case
            // the registered callbacks never hear about it.
            if (!Game.Instance.TutorialCanDeploy(null, model) )
            {
                return;
            }
            if (onDown != null)
			{
				onDown(eventData, this);
			}
		}


		public void OnPointerUp(PointerEventData eventData)
		{
            if (!Game.Instance.TutorialCanDeploy(null, model))
            {
                return;
            }
            if (onUp != null)
			{
				onUp(eventData, this);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
            if (!Game.Instance.TutorialCanDeploy(null, model))
            {
                return;
            }
            if (onDrag != null)
			{
				onDrag(eventData, this);
			}
		}

		public void OnDrop(PointerEventData eventData)
		{
		}

		public void OnPointerClick(PointerEventData eventData)
		{
		}

		protected override void Awake()
		{
			base.Awake();
			// Cached here so drag code can move the card without casting the transform each time.
			rectTransform = this.transform as RectTransform;
		}

		public override void Init()
		{
			base.Init();
			// Relabels the card when the language changes. Clear removes this listener.
			Localization.OnUpdate.AddListener(Refresh);
			energyView.Init();
			if (characterView == null)
			{
				// Only spawned when no character view exists yet, so calling Init twice does not
				// spawn a second one.
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
				characterView.name = "CharacterView";
				characterView.transform.localScale = Vector2.one;
				RectTransform rtc;
				rtc = characterView.transform as RectTransform;
				// Anchors and pivot point both sit at bottom centre, so a zero anchored position
				// stands the character on the container's bottom edge.
				Vector2 pivot = new Vector2(0.5f, 0f);
				rtc.anchorMax = pivot;
				rtc.anchorMin = pivot;
				rtc.anchoredPosition = Vector2.zero;
				characterView.Init();
			}
		}

		public void SetPotentialDrop(Data.Location LOCATION)
		{
            // Returning early on the same location keeps repeated hover calls during a drag from
            // restarting the skill fades.
            if(_potentialDropLocation == LOCATION )
            {
                return;
            }
            _potentialDropLocation = LOCATION;
			if (_potentialDropLocation == null)
			{
				// Passing null, for example from Clear, sets every skill back to full opacity and
				// clears the future amounts.
				skillListView.HighliteSkill(SkillType.NULL);
			}
			else
			{
				if (LOCATION is Explore)
				{
					Enemy enemy = (LOCATION as Explore).GetEnemy();
					// An Explore location whose enemy has a person stands for a fight, so FIGHT is
					// highlighted instead of EXPLORE.
					if (enemy != null && enemy.person != null)
					{
						skillListView.HighliteSkill(SkillType.FIGHT);
					}
					else
					{
						skillListView.HighliteSkill(SkillType.EXPLORE);
					}
				}
				else if (LOCATION is Forage)
				{
					Forage forage = LOCATION as Forage;
					if (forage.HasConsumables())
					{
                        // The modifier lists start empty. If the item is not one this person can
                        // use, every skill ends up dimmed to 0.15.
                        SkillChangeReason skillChangeReason = SkillChangeReason.NONE;
                        List<SkillModifier> skillModifiers = new List<SkillModifier>();
                        List<SkillModifier> negativeModifiers = new List<SkillModifier>();

                        // A tool counts only when this person can equip one. Its modifiers are
                        // shown as gains, and those of the currently worn tool as losses.
                        if (forage.ItemAmount.Item is Tool && model.Equipment.CanEquipTool)
						{
							Tool tool = forage.ItemAmount.Item as Tool;
                            skillChangeReason = SkillChangeReason.TOOL;
                            skillModifiers = tool.SkillModifiers;

                            if (model.Equipment.Tool != null)
                            {
                                negativeModifiers = model.Equipment.Tool.SkillModifiers;
                            }
						}
						else if (forage.ItemAmount.Item is Hat && model.Equipment.CanEquipHat)
						{
							Hat hat = forage.ItemAmount.Item as Hat;
                            skillModifiers = hat.SkillModifiers;
                            skillChangeReason = SkillChangeReason.HAT;

                            // Swapping hats shows the worn hat's modifiers as the amounts that
                            // would be lost.
                            if (model.Equipment.Hat != null)
                            {
                                negativeModifiers = model.Equipment.Hat.SkillModifiers;
                            }

                        }
						else if (forage.ItemAmount.Item is Buff)
						{
							skillChangeReason = SkillChangeReason.CONSUMABLE;
							Buff feather = forage.ItemAmount.Item as Buff;
							foreach (Modifier modifier in feather.Modifiers)
							{
								SkillModifier skillModifier = modifier as SkillModifier;

								// Mechs gain nothing from a buff, so for them the list stays empty
								// and all skills are dimmed.
								if (skillModifier != null && !(model is Mech))
								{
									skillModifiers.Add(skillModifier);
								}
							}
						}
                        // Each skill is matched by type against both lists. Only skills with a
                        // gain or a loss stay fully visible.
                        skillListView.HighliteMultipleSkills(skillModifiers,negativeModifiers, skillChangeReason);
					}
					else
					{
						skillListView.HighliteSkill(SkillType.FORAGE);
					}
				}
				else if (LOCATION is Build)
				{
					skillListView.HighliteSkill(SkillType.BUILD);
				}
				else if (LOCATION is Labor)
				{
					// Labor is shown with the forage skill.
					skillListView.HighliteSkill(SkillType.FORAGE);
				}
				else 
				{
					skillListView.HighliteSkill(SkillType.NULL);
				}
			}
		}

		public override void OnModelChange()
		{
			base.OnModelChange();
			// After Clear the character view is gone, so a new model triggers Init again to
			// respawn it and re-subscribe to localization.
			if (characterView == null)
			{
				Init();
			}
			foreach (GameObject gameObject in effects)
			{
				gameObject.SetActive(false);
			}
			// The energy display is reset before Refresh so nothing from the previous person shows
			// through.
			energyView.Clear();
			Refresh();
			
		}

		public override void Refresh()
		{
			if (model == null)
			{
				return;
			}
			base.Refresh();
			// An id greater than 0 means the text is fetched from localization. Otherwise the
			// literal title stored on the model is used.
			string name = model.DescriptionInfo.TitleId > 0 ? Localization.Get(model.DescriptionInfo.TitleId) : model.DescriptionInfo.Title;
            string description = model.DescriptionInfo.DescriptionId > 0 ? Localization.Get(model.DescriptionInfo.DescriptionId) : Model.DescriptionInfo.Description;
            // The name goes on the first line, with the description below it in a smaller,
            // coloured size-10 run.
            this.personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", name, description);

            energyView.SetEnergy(model.Energy, true);
			skillListView.Person = model;
			if(characterView != null)
			{
			characterView.Person = model;
			}

			// Transition animations play only on the top card, and only when the navigation count
			// is zero. In every other case the old values are just written without animating.
			if(Game.PeopleView.topView == this)
			{
				if (Game.Navigation.Count == 0)
				{
                    // Only energy transitions are animated. The bar moves from the old to the new
                    // value and the camp heal clip plays.
                    foreach (ChangeTransition transition in PersonManager.Instance.GetChangeTransitions(model, true))
                    {
                        switch (transition.type)
                        {
                            case ChangeTransitionType.Energy:
                                energyView.SetEnergyTransition(transition.from, transition.to);
                                _animation.Play("personCampHeal");
                                break;
                        }
                    }
				}
				else 
				{
					JustSetOldValues();
				};
			}
			else 
			{
				JustSetOldValues();
			};

        }

        /// <summary>
        /// Applies pending transitions without animation. The energy view gets the old energy. Any
        /// skill or equipment transition reassigns the person to the skill list, which refreshes
        /// it.
        /// </summary>
        private void JustSetOldValues()
        {
            bool refreshSkills = false;
            foreach (ChangeTransition transition in PersonManager.Instance.GetChangeTransitions(model, false))
            {
                switch (transition.type)
                {
                    case ChangeTransitionType.Energy:
                        energyView.SetOldEnergy(transition.from);
                        break;
                    case ChangeTransitionType.ExploreSkill:
                        refreshSkills = true;
                        break;
                    case ChangeTransitionType.ForageSkill:
                        refreshSkills = true;
                        break;
                    case ChangeTransitionType.BuildSkill:
                        refreshSkills = true;
                        break;
                    case ChangeTransitionType.FightSkill:
                        refreshSkills = true;
                        break;
                    case ChangeTransitionType.HatEquip:
                        refreshSkills = true;
                        break;
                    case ChangeTransitionType.ToolEqip:
                        refreshSkills = true;
                        break;
                }
            }
            if (refreshSkills)
            {
                skillListView.Person = model;
            }
        }

        /// <summary>
        /// Resets the card for reuse. It drops the callbacks, makes the card clickable again,
        /// clears the drop highlight, and returns the character view to the views pool.
        /// </summary>
        public override void Clear()
		{
			onDrag = null;
			onUp = null;
			onDown = null;
			Interact = true;
			SetPotentialDrop(null);
			if (characterView != null)
			{
				PoolManager.Pools["views"].Despawn(characterView.transform);
				characterView.Clear();
				characterView = null;
			}
			// Pairs with the AddListener in Init, so a cleared card no longer refreshes on
			// language change.
			Localization.OnUpdate.RemoveListener(Refresh);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{

		}

		public void OnPointerExit(PointerEventData eventData)
		{

		}

		public void OnSelect(BaseEventData eventData)
		{

		}

		/// <summary>
		/// Whether the back image is a raycast target. Clear sets it back to true.
		/// </summary>
		public bool Interact
		{
			get
			{
				return back.raycastTarget;
			}
			set
			{
				back.raycastTarget = value;
			}
		}
	}
}
