/*
 * Tutorial step that guides a drag onto the explore panel's handle. Inspector flags choose when it
 * ends: when exploring starts, when discovery is full, or when any discovery has been made. Begin
 * builds the drag sequence and then shows the hand either at once or after showDelay seconds. Each
 * LateUpdate, while not hidden, places the hand between the people view and the explore handle by
 * lerp, and hides the step once the explore model is busy working.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
    public class ExploreTutorialPart : TutorialPart
    {
        [UnityEngine.SerializeField]
        private float showDelay;
        [UnityEngine.SerializeField]
        private bool completeOnStartExplore;
        [UnityEngine.SerializeField]
        private bool completeOnFinishExplore;

        /// <summary>
        /// Fetched once in Awake from tutorialActionId, so it is set before Begin or any end check
        /// runs.
        /// </summary>
        Explore _model;
        private void Awake()
        {
            if (_model == null)
            {
                _model = Collection.GetObject<Explore>(tutorialActionId);
            }
        }

        protected override bool CheckEndCondition()
        {
            // If both flags are set, completeOnStartExplore wins.
            if (completeOnStartExplore)
            {
                return _model.IsBusyWorking();
            }
            else if (completeOnFinishExplore)
            {
                return _model.Discover.Amount.IsFull();
            }
            else
            {
                // With neither flag set, the step ends as soon as the discover amount is no longer
                // empty.
                return !_model.Discover.Amount.IsEmpty();
            }
        }

        public override void Begin()
        {
            base.Begin();

            BuildDragSequence();

            if (showDelay > 0)
            {
                // A positive delay waits that many seconds in a coroutine, and any other value
                // shows at once.
                StartCoroutine(WaitForShow());
            }
            else
            {
                Show();
            }
        }

        private IEnumerator WaitForShow()
        {
            yield return new WaitForSeconds(showDelay);
            // Stops other coroutines on this component so Show runs only once.
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();
            handTransform.gameObject.SetActive(true);
            // The hand pops to scale 1 after half a second and then plays the drag sequence.
            handTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
        }

        private void LateUpdate()
        {
            if (hidden)
            {
                return;
            }
          
            // With lerp 0 the hand sits at the people view plus (30, -15), and with lerp 1 at the
            // explore handle target plus (30, -20).
            handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30f, -15, 0), Game.ExploreView.HandleView.AnimationTarget.position + new Vector3(30, -20, 0), lerp);
            TryToHide();
        }

        private void TryToHide()
        {
            if (_model != null && _model.IsBusyWorking())
            {
                Hide();
            }
        }

        public override void End()
        {
            StopAllCoroutines();
            base.End();
        }
    }
}
