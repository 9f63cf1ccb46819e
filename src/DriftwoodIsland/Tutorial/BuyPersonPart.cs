/*
 * Tutorial step that walks the player through unlocking a person in the shop: open the shop,
 * switch to the person tab, then buy. Each LateUpdate reads the shop state and picks a mode: 0
 * when the shop is closed, 1 when another tab is open, and 2 when the person tab is open and the
 * person is still locked. It moves the hand to that mode's target and refreshes the message. A
 * mode change rewinds the tap sequence and pops the hand in again. The step ends when the person
 * is unlocked while peopleMenuOpen is still true.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
    public class BuyPersonPart : TutorialPart
    {
        [UnityEngine.SerializeField]
        private float showDelay;

        [UnityEngine.Header("Buy person part")]
        [UnityEngine.SerializeField]
        private TutorialAction buyPersonAction;
        [UnityEngine.SerializeField]
        private string buyPersonId;
        [UnityEngine.SerializeField]
        private int buyPersonMessageId;
        [UnityEngine.SerializeField]
        private string shopItemId;
        private PersonShopItemView shopItem;
        [UnityEngine.SerializeField]
        private string personId;
        private Person person;

        /// <summary>
        /// Current guidance mode as set by LateUpdate: 0, 1 or 2.
        /// </summary>
        private int mode = 0;
        [SerializeField]
        private int messageStepId = -1;
        /// <summary>
        /// Set on reaching the locked person tab, and cleared when the player goes to any other
        /// shop tab.
        /// </summary>
        private bool peopleMenuOpen = false;
        private UnityEngine.Transform targetTab;
        private TutorialAction mainAction;
        private string mainActionId;

        protected override bool CheckEndCondition()
        {
            // Refreshes the people view on every end check, before the condition is read.
            Game.PeopleView.Refresh();

            return person != null && !person.IsLocked() && peopleMenuOpen;
        }

        public override void Begin()
        {
            base.Begin();

            person = Collection.GetObject<Person>(personId);
            // Resolves the shop entry's view; the as-cast yields null if that view is not a
            // PersonShopItemView.
            shopItem = Game.ShopView.Get(ShopManager.instance.Get(shopItemId)) as PersonShopItemView;

            BuildTapSequence();

            // A zero or negative delay shows the step at once.
            if (showDelay > 0)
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
            yield return new WaitForSeconds(showDelay);
            StopAllCoroutines();
            Show();
        }

        public override void Show()
        {
            base.Show();
            SetMessage(mode);
            handTransform.gameObject.SetActive(true);
            // Starts from zero scale so the pop-in tween grows the hand from nothing.
            handTransform.localScale = Vector3.zero;
            handTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
        }

        private void LateUpdate()
        {
            // While hidden, neither the hand nor the mode is updated.
            if (hidden)
            {
                return;
            }

            // newMode starts as the current mode, so the branch where the person tab is open and
            // the person is already unlocked leaves mode, hand and peopleMenuOpen unchanged, which
            // lets CheckEndCondition succeed.
            int newMode = mode;

            if (!Game.ShopView.gameObject.activeSelf)
            {
                newMode = 0;
                // Shop closed: the hand points near the rehab view's target, offset by (16, -16).
                handTransform.position = Game.RehabView.AnimationTarget.position + new Vector3(16, -16, 0);
            }
            else if (Game.ShopView.IsOpen(ShopItemType.PERSONS) && person.IsLocked())
            {
                peopleMenuOpen = true;
                newMode = 2;
                handTransform.position = shopItem.AnimationTarget.transform.position;
            }
            else if (Game.ShopView.IsOpen(ShopItemType.PERSONS) && !person.IsLocked())
            {
            }
            else
            {
                peopleMenuOpen = false;

                // The tab transform is looked up once and reused after that.
                if (targetTab == null)
                {
                    targetTab = Game.ShopView.personCategory.Tab.transform;
                }

                if (targetTab != null)
                {
                    handTransform.position = targetTab.position;
                }

                newMode = 1;
            }

            if (mode != newMode)
            {
                // Kills running hand tweens and rewinds the sequence, so the new pop-in does not
                // fight the previous animation.
                handTransform.DOKill();
                sequence.Rewind(true);

                handTransform.localScale = Vector3.zero;
                // Mode 1 scales to x = -1, which mirrors the hand horizontally. Other modes scale
                // to 1.
                handTransform.DOScale(newMode == 1 ? new Vector3(-1, 1, 1) : Vector3.one, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());

                mode = newMode;
            }

            // The message is rewritten every frame, not only on mode changes.
            SetMessage(mode);
        }

        /// <summary>
        /// Modes 0 and 1 share messageStepId, mode 2 uses buyPersonMessageId, and mode 3 uses the
        /// base messageTranslationId. This class never sets mode 3. Any other value leaves the
        /// message as it was.
        /// </summary>
        private void SetMessage(int mode)
        {
            switch (mode)
            {
                case 0:
                    {
                        SetMessage(Localization.Get(messageStepId));
                    }
                    break;

                case 1:
                    {
                        SetMessage(Localization.Get(messageStepId));
                    }
                    break;
                case 2:
                    {
                        SetMessage(Localization.Get(buyPersonMessageId));
                    }
                    break;
                case 3:
                    {
                        SetMessage(Localization.Get(messageTranslationId));
                    }
                    break;
            }
        }
    }
}
