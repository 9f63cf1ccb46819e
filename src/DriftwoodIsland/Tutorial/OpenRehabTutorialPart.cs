/*
 * Tutorial step that guides the player to open the shop and then close it again. Each LateUpdate
 * picks a mode from the shop state. Mode 0 is shop closed, with the hand at the rehab target. Mode
 * 1 is person tab open, with the hand at the close button. Mode 2 is another tab open, with the
 * hand on the person tab. Any open shop sets rehabOpened, and the step ends once that flag is set
 * and the shop is closed again.
 */
using DG.Tweening;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Tutorial
{
    public class OpenRehabTutorialPart : TutorialPart
    {
        /// <summary>
        /// Stays true once set; nothing in this class clears it.
        /// </summary>
        private bool rehabOpened;
        private UnityEngine.Transform targetTab;

        /// <summary>
        /// Current mode: 0 shop closed, 1 person tab open, 2 another tab open.
        /// </summary>
        private int mode = 0;
        [SerializeField]
        private int messageStepId = -1;

        protected override bool CheckEndCondition()
        {
            Game.PeopleView.Refresh();

            return rehabOpened && !Game.ShopView.gameObject.activeSelf;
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

            
            // The first message depends on whether the shop is already open when the step shows.
            SetMessage(Localization.Get(Game.ShopView.gameObject.activeSelf ? messageTranslationId : messageStepId));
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

            int newMode = mode;

            if (!Game.ShopView.gameObject.activeSelf)
            {
                newMode = 0;
                
                // Hand near the rehab view target, offset by (16, -16).
                handTransform.position = Game.RehabView.AnimationTarget.position + new Vector3(16, -16, 0);
            }
            else if (Game.ShopView.IsOpen(ShopItemType.PERSONS))
            {
                rehabOpened = true;
                // Person tab open: the hand points at the shop's close button.
                handTransform.position = Game.ShopView.closeButton.transform.position;
                newMode = 1;
            }
            else
            {
                rehabOpened = true;

                if (targetTab == null)
                {
                    // The person tab transform is looked up once and reused after that.
                    targetTab = Game.ShopView.personCategory.Tab.transform;
                }

                if (targetTab != null)
                {
                    handTransform.position = targetTab.position;
                }

                newMode = 2;
            }

            if (mode != newMode)
            {
                handTransform.DOKill();
                sequence.Rewind(true);

                handTransform.localScale = Vector3.zero;
                // Mode 1 scales to x = -1, which mirrors the hand. Other modes use scale 1.
                handTransform.DOScale(newMode == 1 ? new Vector3(-1, 1, 1) : Vector3.one, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());

                mode = newMode;
                // The message only changes with the mode: mode 0 shows messageStepId, and modes 1
                // and 2 show the base messageTranslationId.
                SetMessage(Localization.Get(mode == 0 ? messageStepId : messageTranslationId));
            }

        }
    }
}
