/*
 * Guides the player to open the forage panel and select the forage entry whose id is
 * tutorialActionId. It allows opening the "forage" group and requires a selection in it. Begin
 * builds the tap loop and then shows the hint. If the forage panel has no current model yet, it
 * checks every 0.5 seconds until one exists. LateUpdate tracks whether the panel is open, restarts
 * the hand pop-in and swaps the message when that changes, and pins the hand either on the target
 * entry or on the panel handle.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DriftwoodIsland.Tutorial
{
    public class SelectForageTutorialPart : TutorialPart
    {
        private ForageView view;

        [SerializeField]
        private int messageStepId = -1;

        private bool panelOpened = false;

        /// <summary>
        /// True only after the player has selected the forage entry with the Id tutorialActionId.
        /// </summary>
        protected override bool CheckEndCondition() => Game.ForageView.CurrentModel != null && Game.ForageView.CurrentModel.Id == tutorialActionId;

        public override bool CanOpen(string GROUP) => GROUP == "forage";
        public override bool MustSelectInGroup(string GROUP) => GROUP == "forage";

        public override void Begin()
        {
            base.Begin();
            if (view == null)
            {
                view = Game.ForageView.Get(Collection.GetObject<Forage>(tutorialActionId));
            }
            BuildTapSequence();
            if(Game.ForageView.CurrentModel == null)
            {
                StartCoroutine(WaitForShow());
            }
            else
                Show();
        }

        private IEnumerator WaitForShow()
        {
            // This loop polls twice a second and never times out, so the hint stays unshown until
            // the panel has a model.
            while(Game.ForageView.CurrentModel == null)
            {
                yield return new WaitForSeconds(0.5f);
            }
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();

            panelOpened = Game.ForageView.IsOpen;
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
            var currentPanelOpened = Game.ForageView.IsOpen;
            if (panelOpened != currentPanelOpened)
            {
                handTransform.DOKill(false);
                if(view == null)
                {
                    view = Game.ForageView.Get(Collection.GetObject<Forage>(tutorialActionId));
                }
                // Rewinding stops the tap loop mid-press, so the press cycle starts cleanly after
                // the new pop-in completes.
                sequence.Rewind();

                panelOpened = currentPanelOpened;

                handTransform.localScale = Vector3.zero;
                handTransform.DOScale(1f, 0.4f)
               .SetEase(Ease.OutBack)
               .SetDelay(panelOpened ? 1 : 0)
               .OnComplete(() =>
               {
                   sequence.Play();
               });
                SetMessage(Localization.Get(panelOpened ? messageTranslationId : messageStepId));
                // When the panel is open, the bubble moves 100 units left as well as to height 20.
                // When it is closed, it sits at (0, 20).
                SetMessageOffset(20, panelOpened ? -100 : 0);
            }

            if (panelOpened)
            {
                if(view != null)
                    handTransform.position = view.transform.position;
            }
            else
            {
                var area = Game.ForageView.HandleView.AnimationTarget;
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
