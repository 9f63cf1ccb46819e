/*
 * A pooled board cell that holds a GardenState, shows it as a sprite or animation, and moves it on
 * through GardenStateTransition objects. A click asks the state for a transition using the CLICK
 * addition. TransitionToState swaps the state and plays the transition animation. SetState then
 * applies rewards and refreshes visuals, and either schedules an auto transition one frame later
 * or lists the addition icons. stateRepeats counts consecutive transitions back into the same
 * state and feeds both the progress bar and the auto-transition choice. Every time InTransition is
 * set to false, the board's end-game check runs.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden tile.
    /// </summary>
    public class GardenTile : Poolable, IPointerClickHandler
    {
        /// <summary>
        /// The icon.
        /// </summary>
        [SerializeField]
        private Image icon;
        /// <summary>
        /// The icon back.
        /// </summary>
        [SerializeField]
        private Image iconBack;
        /// <summary>
        /// The icon animate.
        /// </summary>
        [SerializeField]
        private ImageAnimate iconAnimate;
        /// <summary>
        /// The bar.
        /// </summary>
        private GardenTileBar bar;
        /// <summary>
        /// The state.
        /// </summary>
        [HideInInspector]
        public GardenState state;
        /// <summary>
        /// The garden.
        /// </summary>
        private GameGarden garden;
        /// <summary>
        /// The cloud.
        /// </summary>
        private Poolable cloud;
        /// <summary>
        /// The last state effects.
        /// </summary>
        private GardenLastState lastState;
        /// <summary>
        /// The in transition flag.
        /// </summary>
        private bool inTransition = false;
        /// <summary>
        /// The state repeats.
        /// </summary>
        public int stateRepeats = 0;
        /// <summary>
        /// The state repeats target.
        /// </summary>
        public int stateRepeatsTarget = -1;
        /// <summary>
        /// The custom auto transition.
        /// </summary>
        private GardenStateTransition customAutoTransition;
        /// <summary>
        /// The icons.
        /// </summary>
        private readonly List<GardenTileIcon> icons = new List<GardenTileIcon>();
        /// <summary>
        /// The alert.
        /// </summary>
        private GardenBug alert;

        /// <summary>
        /// Init the specified garden and state.
        /// </summary>
        /// <param name="garden">Garden.</param>
        /// <param name="state">State.</param>
        public GardenTile Init(GameGarden garden, GardenState state)
        {
            // garden has to be assigned before ResetBoard, because SetState reads states,
            // additions, the level and the board through it.
            this.garden = garden;
            ResetBoard(state);
            return this;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GardenTile"/> in transition.
        /// </summary>
        /// <value><c>true</c> if in transition; otherwise, <c>false</c>.</value>
        public bool InTransition{
            get { return inTransition; }
            // Only clearing the flag has a side effect: it runs the board's CheckEndGame. Setting
            // it to true just records it.
            set { 
                inTransition = value;
                if (!inTransition)
                {
                    garden.board.CheckEndGame();
                }
            }
        }

        /// <summary>
        /// Sets the custom auto transition.
        /// </summary>
        /// <param name="transition">Transition.</param>
        public void SetCustomAutoTransition(GardenStateTransition transition)
        {
            // The stored transition is used at most once: SetState starts it after the tile
            // settles with no auto transition, then clears it.
            customAutoTransition = transition;
        }

        /// <summary>
        /// Resets the board.
        /// </summary>
        /// <param name="state">State.</param>
        public void ResetBoard(GardenState state, int repeats = 0, int repeatsTarget = -1)
        {
            // By default repeat progress starts at 0 and the target at -1. The state interprets
            // both values in GetLoopCount and GetAutoTransition.
            stateRepeats = repeats;
            stateRepeatsTarget = repeatsTarget;
            this.state = state;
            SetState();
        }

        /// <summary>
        /// Raises the pointer click event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // When specials cost moves, clicks do nothing once the level has no moves. HasMoves
            // stays true while movesMax is 0 or less.
            if (garden.board.specialsUseMoves && !garden.model.level.HasMoves)
            {
                return;
            }
            // A null inherent transition means the state has no reaction to a click at all. The
            // later result may be transitionNone, which changes nothing and costs no move.
            if (state.GetInherentTransition(garden, garden.GetAddition(GardenAdditionType.CLICK), this) == null)
            {
                return;
            }
            GardenStateTransition transition = state.GetTransition(garden, garden.GetAddition(GardenAdditionType.CLICK), this);
            if (transition != null && transition != garden.transitionNone)
            {
                // The move is charged only after a real transition has started.
                TransitionToState(transition);
                garden.model.AddMove();
            }
        }

        /// <summary>
        /// Transition to state.
        /// </summary>
        /// <param name="transition">Transition.</param>
        public GardenState TransitionToState(GardenStateTransition transition)
        {
            if (transition.addition == GardenAdditionType.SPECIAL_RAIN || transition.addition == GardenAdditionType.SPECIAL_RAINBOW || transition.addition == GardenAdditionType.SPECIAL_SUN)
            {
                AudioController.Play("garden_powerup_create");
            }
            GardenState newState;
            // transitionNone keeps the current state and leaves the repeat counters untouched.
            if (transition == garden.transitionNone)
            {
                newState = state;
            }
            else
            {
                newState = garden.GetState(transition.state);
                // Re-entering the same state counts as a repeat: for example, 2 becomes 3 and the
                // bar updates at once. Entering a different state resets the count to 0 and the
                // target to -1.
                if (newState == state)
                {
                    stateRepeats++;
                    UpdateBar();
                }
                else
                {
                    stateRepeats = 0;
                    stateRepeatsTarget = -1;
                }
            }
            state = newState;
            // The flag is raised before any visuals change, so the end-game check waits until
            // SetState lowers it again.
            InTransition = true;
            if (transition.spriteBack != null)
            {
                iconBack.gameObject.SetActive(true);
                iconBack.overrideSprite = transition.spriteBack;
                iconBack.SetNativeSize();
                // state already holds the new state here, so the back sprite uses the offset of
                // the state being entered.
                iconBack.rectTransform.anchoredPosition = state.positionOffset;
            }
            else
            {
                iconBack.gameObject.SetActive(false);
            }
            // With an animation, rewards and the new state's display wait for the animation's
            // completion callback. Addition icons are cleared while it plays. Without an
            // animation, they are applied at once.
            if (transition.animation != null && transition.animation.Length > 0)
            {
                icon.rectTransform.anchoredPosition = transition.positionOffset;
                iconAnimate.Init(transition.animation);
                iconAnimate.Play(transition.animationDirection, transition.animationLoop, () => SetState(transition.reward));
                ClearIcons();
            }
            else
            {
                SetState(transition.reward);
            }
            // Returns the state assigned above; any follow-up auto transition runs in a later
            // frame.
            return state;
        }

        private void ClearIcons()
        {
            foreach(GardenTileIcon icon in icons)
            {
                icon.Remove();
            }
            icons.Clear();
        }

        private void UpdateIcons()
        {
            // Icons are rebuilt from scratch on every call rather than updated in place.
            ClearIcons();
            foreach(GardenStateTransition transition in state.transitions)
            {
                // An icon appears only if the transition has one flagged iconShow, the addition
                // unlocks strictly before this level number, and the level gives that addition a
                // positive weight. With unlockLevel 5, the icon is hidden on level 5 and shown on
                // level 6. An unknown (null) addition passes the unlock test.
                if (transition.icon == null || !transition.iconShow)
                {
                    continue;
                }
                GardenAddition addition = garden.GetAddition(transition.addition);
                if (addition != null && addition.unlockLevel >= garden.model.level.level)
                {
                    continue;
                }
                if (!garden.model.level.HasAddition(transition.addition))
                {
                    continue;
                }
                icons.Add(Pooler.Spawn<GardenTileIcon>("GardenTileIcon", rectTransform).Show(transition.icon));
            }
            UpdateBar();
        }

        /// <summary>
        /// Updates the bar.
        /// </summary>
        private void UpdateBar()
        {
            if (state.showBar)
            {
                // The bar shows stateRepeats against the loop count the state derives from
                // stateRepeatsTarget. It is spawned only the first time it is needed.
                int required = state.GetLoopCount(stateRepeatsTarget);
                if (bar == null)
                {
                    bar = Pooler.Spawn<GardenTileBar>("GardenTileBar", rectTransform).Show();
                }
                bar.SetData(stateRepeats, required);
                // The three moves leave iconBack first, then icon, then bar. The bar therefore
                // draws over both images, while other children such as icons draw over the bar.
                bar.rectTransform.SetAsFirstSibling();
                icon.rectTransform.SetAsFirstSibling();
                iconBack.rectTransform.SetAsFirstSibling();
            }
            else if(bar != null)
            {
                // Remove fades out before destroying, but the reference is dropped now, so a later
                // call spawns a fresh bar.
                bar.Remove();
                bar = null;
            }
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        private void SetState(List<GardenStateReward> rewards = null)
        {
            // The particle effect is spawned once and kept while consecutive states want
            // particles. It is removed on entering a state that does not.
            if (state.showParticles && lastState == null)
            {
                lastState = Pooler.Spawn<GardenLastState>("GardenLastState", transform).Init(garden, state);
            }
            else if (!state.showParticles && lastState != null)
            {
                lastState.Remove();
                lastState = null;
            }
            // Special produce types trigger board-wide specials with click particles instead of
            // scoring. Every other produce goes to AddScore, which also credits the points to any
            // POINT goal.
            if (rewards != null && rewards.Count > 0)
            {
                foreach (GardenStateReward reward in rewards)
                {
                    switch (reward.produce)
                    {
                        case GardenProduceType.SPECIAL_RAIN:
                            Pooler.Spawn<PoolableParticles>("GardenSpecialRainClick", rectTransform).Init();
                            garden.board.SpecialRain();
                            break;
                        case GardenProduceType.SPECIAL_SUN:
                            Pooler.Spawn<PoolableParticles>("GardenSpecialSunClick", rectTransform).Init();
                            garden.board.SpecialSun();
                            break;
                        case GardenProduceType.SPECIAL_RAINBOW:
                            Pooler.Spawn<PoolableParticles>("GardenSpecialRainbowClick", rectTransform).Init();
                            garden.board.SpecialRainbow();
                            break;
                        default:
                            garden.model.level.AddScore(this, reward.produce, reward.amount, reward.points);
                            // A particle flies only to header targets that exist. When points are
                            // positive, a second particle goes to the POINT target, still using
                            // this produce's mini icon.
                            IBlinkable blink = garden.header.GetProduceTarget(reward.produce);
                            if (blink != null)
                            {
                                AudioController.Play(reward.produce == GardenProduceType.CAVEMAN ? "winter_caveman_complete" : "garden_collect");
                                garden.particles.AddParticles(rectTransform, blink.BlinkTarget, garden.GetProduce(reward.produce).iconMini, 1, blink);
                            }
                            if (reward.points > 0)
                            {
                                blink = garden.header.GetProduceTarget(GardenProduceType.POINT);
                                if (blink != null)
                                {
                                    AudioController.Play(reward.produce == GardenProduceType.CAVEMAN ? "winter_caveman_complete" : "garden_collect");
                                    garden.particles.AddParticles(rectTransform, blink.BlinkTarget, garden.GetProduce(reward.produce).iconMini, 1, blink);
                                }
                            }
                            break;
                    }
                }
            }
            if (state.spriteBack != null)
            {
                iconBack.gameObject.SetActive(true);
                iconBack.overrideSprite = state.spriteBack;
                iconBack.SetNativeSize();
            }
            else
            {
                iconBack.gameObject.SetActive(false);
            }
            // Any running animation is torn down first, so a finished transition animation does
            // not keep playing over the new state.
            iconAnimate.Destroy();
            icon.rectTransform.anchoredPosition = state.positionOffset;
            if (state.spriteAnimation != null && state.spriteAnimation.Length > 0)
            {
                iconAnimate.Init(state.spriteAnimation);
                // The listed ids loop forward with no delays. "H" yoyos forward. Every other
                // animated state yoyos in reverse, with random values from 2 to 6 for both float
                // arguments, so tiles vary from one another.
                switch (state.id)
                {
                    case "SS":
                    case "SR":
                    case "SRB":
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.LOOP, null, 0, 0);
                        break;
                    case "H":
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.YOYO, null, 0, 0, 10);
                        break;
                    default:
                        iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.REVERSE, ImageAnimate.ImageAnimatePlayLoop.YOYO, null, Random.Range(2.0f, 6.0f), Random.Range(2.0f, 6.0f), 10);
                        break;
                }
            }
            else
            {
                icon.overrideSprite = state.sprite;
                icon.SetNativeSize();
            }
            // An auto transition is followed only if its target state exists. The tile then stays
            // in transition, skips the icon refresh and returns early. Any stored custom
            // transition is kept for a later SetState.
            GardenStateTransition autoTransition = state.GetAutoTransition(stateRepeats, stateRepeatsTarget);
            if (autoTransition != null)
            {
                if (garden.GetState(autoTransition.state) != null)
                {
                    InTransition = true;
                    StartCoroutine(TransitionToStateDelay(autoTransition));
                    return;
                }
            }
            // Settled path: icons are refreshed, and lowering the flag runs the end-game check
            // before any custom transition is scheduled.
            UpdateIcons();
            InTransition = false;
            if (customAutoTransition != null)
            {
                Debug.Log("Has custom auto transition " + customAutoTransition);
                StartCoroutine(TransitionToStateDelay(customAutoTransition));
                customAutoTransition = null;
            }
        }

        /// <summary>
        /// Transitions to state delay.
        /// </summary>
        /// <returns>The to state delay.</returns>
        /// <param name="transition">Transition.</param>
        private IEnumerator TransitionToStateDelay(GardenStateTransition transition)
        {
            // The flag stays up across the one-frame wait. Because of the wait, TransitionToState
            // is not re-entered from inside the SetState call that scheduled it.
            InTransition = true;
            yield return null;
            TransitionToState(transition);
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public override void Destroy()
        {
            // Child pooled objects are destroyed directly, without their fade-out Remove. garden
            // is dropped before the base Destroy runs.
            if (alert != null)
            {
                alert.Destroy();
                alert = null;
            }
            if (lastState != null)
            {
                lastState.Destroy();
                lastState = null;
            }
            iconAnimate.Destroy();
            if (bar != null)
            {
                bar.Destroy();
                bar = null;
            }
            foreach(GardenTileIcon icon in icons)
            {
                icon.Destroy();
            }
            icons.Clear();
            garden = null;
            base.Destroy();
        }

    }
}
