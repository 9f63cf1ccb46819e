/*
 * Tutorial step that guides the player to drag onto the build panel's handle, and it ends once the
 * build model's amount is full. Begin builds the drag sequence. It then shows the hand at once if
 * the build view already displays this model, and otherwise polls every half second until it does.
 * Each LateUpdate places the hand between the people view and the build handle by the lerp value,
 * and hides the step once the model is busy working. End stops any pending wait before the base
 * teardown.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
    public class BuildTutorialPart : TutorialPart
    {
        /// <summary>
        /// Cache for the Build found by tutorialActionId; the model property fills it on first
        /// read.
        /// </summary>
        public Build _model;
        protected Build model
        {
            get
            {
                // Looks the model up lazily, so the lookup runs only once per component while it
                // returns non-null.
                if (_model == null)
                {
                    _model = Collection.GetObject<Build>(tutorialActionId);
                }
                return _model;
            }
        }

        protected override bool CheckEndCondition()
        {
            return model.Amount.IsFull();
        }

        public override void Begin()
        {
            base.Begin();

            BuildDragSequence();

            // Compares references, so only this exact model object counts as shown.
            if (Game.BuildView.CurrentModel != model)
            {
                StartCoroutine(WaitForShow());
            }
            else
            {
                Show();
            }
        }

        private IEnumerator WaitForShow()
        {
            while (Game.BuildView.CurrentModel != model)
            {
                yield return new WaitForSeconds(0.5f);
            }
            // Stops every other coroutine on this component before showing, so no second wait loop
            // can call Show again.
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();
            // Puts the message 80 units above its parent's origin.
            message.transform.localPosition = new Vector3(0, 80, 0);
            handTransform.gameObject.SetActive(true);
            // After a half-second delay the hand pops from its current scale to 1 with an
            // overshoot, and only then starts the drag sequence.
            handTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
        }

        private void LateUpdate()
        {
            // With lerp 0 the hand sits at the people view plus (30, -15), and with lerp 1 at the
            // build handle target plus (30, -20).
            handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30f, -15, 0), Game.BuildView.HandleView.AnimationTarget.position + new Vector3(30, -20, 0), lerp);
            TryToHide();
        }

        private void TryToHide()
        {
            // Reads the field rather than the property, so it stays quiet until something has
            // loaded the model.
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
