/*
 * Drives one board cell through a state machine and shows it. A click asks the current state for a
 * transition. TransitionToState either plays the transition animation and applies its rewards in
 * the completion callback, or applies them at once through SetState. SetState hands out score or
 * board-wide specials, refreshes sprites, and, if the state has an auto transition, starts it a
 * frame later. This repeats until a state has no usable auto transition. The InTransition flag
 * marks the tile busy, and clearing it asks the board to check for game end. The tile also manages
 * pooled children: state icons, a repeat-progress bar, a particles object and a bug alert.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.Garden {
    public class GardenTile : Utils.Poolable, IPointerClickHandler {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Image iconBack;

        [SerializeField]
        private ImageAnimate iconAnimate;

        private GardenTileBar bar;
        [HideInInspector]
        public GardenState state;
        private GameGarden garden;
        private Utils.Poolable cloud;
        private GardenLastState lastState;
        private bool inTransition;
        /// <summary>
        /// Counts consecutive transitions back into the same state; a different state or ResetBoard
        /// sets it to 0, and UpdateBar shows it against the state's loop count.
        /// </summary>
        public int stateRepeats;
        /// <summary>
        /// A one-shot transition that is started and cleared once the tile next settles with no
        /// auto transition of its own.
        /// </summary>
        private GardenStateTransition customAutoTransition;
        private GardenBug alert;

        readonly List<GardenTileIcon> icons = new List<GardenTileIcon>();

        /// <summary>
        /// Initiate the sprite; should be called after Instantiation.
        /// </summary>
        public GardenTile Init(GameGarden garden, GardenState state) {
            // garden must be assigned before ResetBoard, because SetState reads the board, model
            // and header through it.
            this.garden = garden;
            ResetBoard(state);
            return this;
        }
        /// <summary>
        /// Return true of the tile is in transition to a new state.
        /// </summary>
        public bool InTransition {
            get { return inTransition; }
            // Every time the flag is set to false the board runs CheckEndGame, so the end-of-game
            // check happens only once a tile has settled.
            set {
                inTransition = value;
                if (!inTransition)
                    garden.board.CheckEndGame();
            }
        }
        /// <summary>
        /// Add a custom auto transition to be played when the current one is over.
        /// </summary>
        public void SetCustomAutoTransition(GardenStateTransition transition) {
            Debug.Log("SetCustomAutoAddition");
            customAutoTransition = transition;
        }
        /// <summary>
        /// Set new state for the tile.
        /// </summary>
        public void ResetBoard(GardenState state) {
            // SetState(null) applies no rewards, but it still refreshes visuals and can start the
            // new state's auto transition.
            stateRepeats = 0;
            this.state = state;
            SetState(null);
        }
        /// <summary>
        /// Show or remove the bug on the tile.
        /// </summary>
        public bool HasAlert {
            // Write-only: true spawns the bug once and repeated true is ignored, while false
            // returns an existing bug to the pool.
            set {
                if (value) {
                    if (alert == null) {
                        alert = Pooler.Spawn<GardenBug>("GardenBug", rectTransform).Init(garden);
                    }
                }
                else if(alert != null) {
                    alert.Destroy();
                    alert = null;
                }
            }
        }
        /// <summary>
        /// Checks for possible actions on click on a tile.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
            // When specials cost moves and none remain, clicks are ignored.
            if (garden.board.specialsUseMoves && !garden.model.level.HasMoves)
                return;

            // The click needs an inherent CLICK transition for the current state and repeat count,
            // otherwise nothing happens. The actual transition then comes from GetTransition, and
            // only a real change, not transitionNone, consumes a move.
            if (state.GetInherentTransition(garden, garden.GetAddition(GardenAdditionType.CLICK), stateRepeats) == null)
                return;

            var transition = state.GetTransition(garden, garden.GetAddition(GardenAdditionType.CLICK), stateRepeats);
            if (transition != null && transition != garden.transitionNone) {
                TransitionToState(transition);
                garden.model.AddMove();
            }
        }
        
        /// <summary>
        /// Play a state transition.
        /// </summary>
        public GardenStateTransition TransitionToState(GardenStateTransition transition) {
            if (transition.addition == GardenAdditionType.SPECIAL_RAIN || transition.addition == GardenAdditionType.SPECIAL_RAINBOW || transition.addition == GardenAdditionType.SPECIAL_SUN) {
                AudioController.Play("garden_powerup_create");
            }

            GardenState newState;
            // transitionNone keeps the current state and leaves stateRepeats untouched.
            if (transition == garden.transitionNone) {
                newState = state;
            }
            else {
                newState = garden.GetState(transition.state);
                // Re-entering the same state increments the repeat count and refreshes the bar
                // immediately; a change of state resets it to 0. Example: A to A to A leaves
                // stateRepeats at 2.
                if (newState == state) {
                    stateRepeats += 1;
                    UpdateBar();
                }
                else {
                    stateRepeats = 0;
                }
            }

            state = newState;
            // The tile is marked busy before any animation, so the end-game check waits until
            // SetState finishes.
            InTransition = true;

            // The back sprite switches to the new state right away, so it already matches while
            // the transition animation plays.
            if (state.spriteBack != null) {
                iconBack.gameObject.SetActive(true);
                iconBack.overrideSprite = state.spriteBack;
                iconBack.SetNativeSize();
            }
            else {
                iconBack.gameObject.SetActive(false);
            }

            // With animation frames the transition plays once, forward or reversed, and its
            // rewards are applied only in the completion callback; icons are cleared meanwhile.
            // Without frames, rewards apply immediately.
            if (transition.animation != null && transition.animation.Length > 0) {
                icon.rectTransform.anchoredPosition = transition.positionOffset;
                iconAnimate.Init(transition.animation);
                iconAnimate.Play(transition.animationReverse ? ImageAnimate.ImageAnimatePlayDirection.REVERSE : ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.NONE, delegate() {
                    SetState(transition.reward);
                }, 0, 0, 30);
                
                ClearIcons();
            }
            else {
                SetState(transition.reward);
            }

            return transition;
        }

        /// <summary>
        /// Each icon fades itself out and returns to the pool, and the list is emptied at once so
        /// new icons can be added.
        /// </summary>
        void ClearIcons() {
            foreach (var icon in icons) {
                icon.Remove();
            }
            icons.Clear();
        }

        /// <summary>
        /// Shows one icon per transition that has an icon sprite, whose addition is unlocked, and
        /// whose addition has a positive weight in the level's spawn table.
        /// </summary>
        void UpdateIcons() {
            ClearIcons();

            foreach (var transition in state.transitions) {
                if(transition.icon == null)
                    continue;

                var addition = garden.GetAddition(transition.addition);
                // An addition unlocks strictly after its unlockLevel. Example: unlockLevel 5 hides
                // the icon on level 5 and shows it on level 6, and a transition with no matching
                // addition skips this test.
                if(addition != null && addition.unlockLevel >= garden.model.level.level)
                    continue;

                if (!garden.model.level.HasAddition(transition.addition))
                    continue;

                icons.Add(Pooler.Spawn<GardenTileIcon>("GardenTileIcon", rectTransform).Show(transition.icon));
            }
            
            UpdateBar();
        }

        void UpdateBar() {
            // The bar needs GetLoopCount() + 1 repeats to fill. Example: a loop count of 2 makes
            // the target 3, so one repeat shows a third. It is moved to the first sibling so it
            // draws behind the other children.
            if (state.showBar) {
                if (bar == null)
                    bar = Pooler.Spawn<GardenTileBar>("GardenTileBar", rectTransform).Show();

                bar.SetData(stateRepeats, state.GetLoopCount() + 1);
                bar.rectTransform.SetAsFirstSibling();
            } else if (bar != null) {
                bar.Remove();
                bar = null;
            }
        }

        /// <summary>
        /// Set the tile to its state, triggering all state rewards and animations.
        /// </summary>
        void SetState(List<GardenStateReward> rewards) {
            // The particles object stays alive across states that have showParticles and is
            // created only once. It is removed on entering a state without the flag.
            if (state.showParticles && lastState == null) {
                lastState = Pooler.Spawn<GardenLastState>("GardenLastState", transform).Init(garden, state);
            }
            else if (!state.showParticles && lastState != null) {
                lastState.Remove();
                lastState = null;
            }

            // Special produce types trigger a board-wide action with a particle burst instead of
            // scoring. Any other produce is added to the level score and flies a mini icon to its
            // header target.
            if (rewards != null && rewards.Count > 0) {
                foreach (var reward in rewards) {
                    switch (reward.produce) {
                        case GardenProduceType.SPECIAL_RAIN:
                            Pooler.Spawn<Utils.PoolableParticles>("GardenSpecialRainClick", rectTransform).Init();
                            garden.board.SpecialRain();
                            break;
                        case GardenProduceType.SPECIAL_SUN:
                            Pooler.Spawn<Utils.PoolableParticles>("GardenSpecialSunClick", rectTransform).Init();
                            garden.board.SpecialSun();
                            break;
                        case GardenProduceType.SPECIAL_RAINBOW:
                            Pooler.Spawn<Utils.PoolableParticles>("GardenSpecialRainbowClick", rectTransform).Init();
                            garden.board.SpecialRainbow();
                            break;
                        default:
                            garden.model.level.AddScore(this, reward.produce, reward.amount, reward.points);
                            var blink = garden.header.GetProduceTarget(reward.produce);
                            if (blink != null) {
                                AudioController.Play("garden_collect");
                                garden.particles.AddParticles(rectTransform, blink.BlinkTarget, garden.GetProduce(reward.produce).iconMini, 1, blink);
                            }
                            // Points also fly a particle to the POINT header target, using the
                            // icon of the reward's produce rather than a point icon.
                            if (reward.points > 0) {
                                blink = garden.header.GetProduceTarget(GardenProduceType.POINT);
                                if (blink != null) {
                                    AudioController.Play("garden_collect");
                                    garden.particles.AddParticles(rectTransform, blink.BlinkTarget, garden.GetProduce(reward.produce).iconMini, 1, blink);
                                }
                            }
                            break;
                    }
                }
            }

            if (state.spriteBack != null) {
                iconBack.gameObject.SetActive(true);
                iconBack.overrideSprite = state.spriteBack;
                iconBack.SetNativeSize();
            } else {
                iconBack.gameObject.SetActive(false);
            }

            // Any running animation is stopped first, so the new state shows either its own
            // animation or its static sprite.
            iconAnimate.Destroy();
            icon.rectTransform.anchoredPosition = state.positionOffset;
            if (state.spriteAnimation != null && state.spriteAnimation.Length > 0) {
                iconAnimate.Init(state.spriteAnimation);
                // "SS", "SR" and "SRB" loop forward continuously. "V" loops forward with two
                // random values between 2 and 6. Every other state plays as a reverse yoyo with
                // random values and a last argument of 10 instead of 30.
                switch (state.id) {
                    case "SS":
                    case "SR":
                    case "SRB":
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.LOOP, null, 0, 0, 30);
                        break;
                    case "V":
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.LOOP, null, Random.Range(2f, 6f), Random.Range(2f, 6f), 30);
                        break;
                    default:
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.REVERSE, ImageAnimate.ImageAnimatePlayLoop.YOYO, null, Random.Range(2f, 6f), Random.Range(2f, 6f), 10);
                        break;
                }
            } else {
                icon.overrideSprite = state.sprite;
                icon.SetNativeSize();
            }

            var transition = state.GetAutoTransition();
            // With no auto transition, or one whose target state the garden does not know, the
            // tile settles. Icons are refreshed, InTransition is cleared, which triggers the
            // end-game check, and any pending custom transition is started once.
            if (transition == null || garden.GetState(transition.state) == null) {
                UpdateIcons();
                InTransition = false;

                if (customAutoTransition != null) {
                    Debug.Log("Has custom auto transition "+ customAutoTransition);
                    StartCoroutine(TransitionToStateDelay(customAutoTransition));
                    customAutoTransition = null;
                }

                return;
            }

            // Otherwise the tile stays busy and the next transition starts a frame later,
            // repeating until a state settles.
            InTransition = true;
            StartCoroutine(TransitionToStateDelay(transition));
        }

        /// <summary>
        /// Yielding one frame defers the chained TransitionToState instead of calling it within the
        /// current SetState. InTransition is set again so the tile reads busy during the wait.
        /// </summary>
        IEnumerator TransitionToStateDelay(GardenStateTransition transition) {
            InTransition = true;
            yield return null;
            TransitionToState(transition);
        }
        /// <summary>
        /// Destroy the tile gameobject and move it to the pool.
        /// </summary>
        public override void Destroy() {
            // Every pooled child is returned at once rather than through the fade-out Remove
            // paths, and the garden reference is dropped before the base class returns the tile to
            // the pool.
            if (alert != null) {
                alert.Destroy();
                alert = null;
            }

            if(lastState != null) {
                lastState.Destroy();
                lastState = null;
            }

            iconAnimate.Destroy();

            if(bar != null)
            {
                bar.Destroy();
                bar = null;
            }

            foreach (var icon in icons) {
                icon.Destroy();
            }

            icons.Clear();

            garden = null;

            base.Destroy();
        }
    }
}
