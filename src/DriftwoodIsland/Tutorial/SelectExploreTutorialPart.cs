/*
 * Guides the player to open the explore panel and pick the explore entry whose id is
 * tutorialActionId, using a pointing hand and a localized message. Begin looks up the entry's
 * view, builds the looping tap animation, and shows the hint either at once or after showDelay
 * seconds. Each LateUpdate checks whether the explore panel is open. When that state changes, it
 * restarts the hand's pop-in and swaps the message and its offset. Every frame it also places the
 * hand on the target entry when the panel is open, or on the panel's handle when it is closed.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DriftwoodIsland.Tutorial
{
    public class SelectExploreTutorialPart : TutorialPart
    {
        [SerializeField]
        private float showDelay = 0;
        private ExploreView view;
        [SerializeField]
        private int messageStepId = -1;

        private bool panelOpened = false;

        /// <summary>
        /// Polled through Check. This is true only once the panel's selected entry has the Id
        /// tutorialActionId.
        /// </summary>
        protected override bool CheckEndCondition() => Game.ExploreView.CurrentModel != null && Game.ExploreView.CurrentModel.Id == tutorialActionId;

        public override bool CanOpen(string ID) => ID == "explore";


        public override void Begin()
        {
            base.Begin();
            if(view == null)
            {
                // The lookup may return null if the entry's view does not exist yet, so LateUpdate
                // retries it whenever the panel state flips.
                view = Game.ExploreView.Get(Collection.GetObject<Explore>(tutorialActionId));
            }
            BuildTapSequence();
            if(showDelay > 0)
            {
                StartCoroutine(WaitForShow());
            }
            else
                Show();
        }

        private IEnumerator WaitForShow()
        {
            yield return new WaitForSeconds(showDelay);
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();

            panelOpened = Game.ExploreView.IsOpen;
            // With the panel open, the base message id is shown. With it closed, messageStepId
            // prompts the player to open the panel first.
            SetMessage(Localization.Get(panelOpened ? messageTranslationId : messageStepId));

            handTransform.gameObject.SetActive(true);

            handTransform.localScale = Vector3.zero;
            handTransform.DOScale(1f, 0.4f)
                .SetEase(Ease.OutBack)
                .SetDelay(0.5f)
                .OnComplete(() =>
                {
                    sequence.Play();
                });
        }

        void LateUpdate()
        {
            if (hidden) return;
            var currentPanelOpened =  Game.ExploreView.IsOpen;
           
            if(panelOpened != currentPanelOpened)
            {
                // Killing the hand tweens and rewinding the tap loop makes the press cycle restart
                // only after the new pop-in finishes.
                handTransform.DOKill(false);
                if(view == null)
                {
                    view = Game.ExploreView.Get(Collection.GetObject<Explore>(tutorialActionId));
                }
                sequence.Rewind();

                panelOpened = currentPanelOpened;

                handTransform.localScale = Vector3.zero;
                // The pop-in waits 1 second after the panel opens and starts at once after it
                // closes.
                handTransform.DOScale(1f, 0.4f)
               .SetEase(Ease.OutBack)
               .SetDelay(panelOpened ? 1 : 0)
               .OnComplete(() =>
               {
                   sequence.Play();
               });
                SetMessage(Localization.Get(panelOpened ? messageTranslationId : messageStepId));
                SetMessageOffset(panelOpened ? 60 : 20);
            }

            if(panelOpened)
            {
                if(view != null)
                {
                    var rect = (view.transform as RectTransform).rect;
                    // Places the hand a quarter of the rect right of and below its centre. For
                    // example, a 200×80 rect puts it 50 units right of and 20 units below the
                    // centre, in the view's local space.
                    handTransform.position = view.transform.TransformPoint(rect.center.x + rect.size.x * 0.25f, rect.center.y - rect.size.y * 0.25f, 0);
                }
            }
            else
            {
                var area = Game.ExploreView.HandleView.AnimationTarget;
                handTransform.position = area.position + new Vector3(30, -20);
            }            
        }

        public override void End()
        {
            StopAllCoroutines();
            base.End();
        }
    }
}
