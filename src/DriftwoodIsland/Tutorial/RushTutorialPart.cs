/*
 * Tutorial step that allows only the rush action and keeps a hand on the explore handle's rush
 * button. LateUpdate pops the hand in again whenever the button is shown and nothing is animating,
 * and sets wasShown on any frame when the button is not shown. Only after that can the step end,
 * either when the explore model is missing or when its amount is no longer empty.
 */
using DG.Tweening;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
    public class RushTutorialPart : TutorialPart
    {
        /// <summary>
        /// Set by LateUpdate on a frame when the rush button is not shown, and gates the end check.
        /// </summary>
        private bool wasShown;
        protected override bool CheckEndCondition()
        {
            if (wasShown == false)
            {
                return false;
            }

            var explore = Collection.GetObject<Explore>(tutorialActionId);
            if (explore == null)
            {
                // A missing explore model ends the step at once.
                return true;
            }
            
            return !explore.Amount.IsEmpty();
        }

        public override bool CanUse(string ID)
        {
            // Every ID other than the exact string rush is refused.
            return ID == "rush";
        }

        public override void Begin()
        {
            base.Begin();
            BuildTapSequence();

            Show();
        }

        public override void Show()
        {
            base.Show();
            // Refreshes the explore view before the hand appears.
            Game.ExploreView.Refresh();
            handTransform.gameObject.SetActive(true);

            handTransform.localScale = Vector3.zero;
            handTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
        }

        private void LateUpdate()
        {
            if (hidden)
            {
                return;
            }

            RushStatView rushButton = Game.ExploreView.HandleView.rushButton;
            // The pop-in restarts only when neither the tap sequence nor any playing tween on the
            // hand is running, so it is not retriggered every frame.
            if (rushButton.shown && !sequence.IsPlaying() && !DOTween.IsTweening(handTransform, true))
            {
                handTransform.gameObject.SetActive(true);
                handTransform.localScale = Vector3.zero;
                handTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
            }
            else if (!rushButton.shown)
            {
                wasShown = true;
            }
            
            // The hand follows the rush button every frame, whether or not the button is shown.
            handTransform.position = rushButton.transform.position;
        }
    }
}
