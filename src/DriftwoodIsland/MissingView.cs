/*
 * Shows a dialog listing the prices from a MissingInfo, with one pooled MissingItem row per price,
 * and a pay button that either buys gems or pays a summed amount. Show(info) subscribes to
 * MissingManager.OnChange, registers a font-replace callback, opens the dialog and builds the
 * rows. Any change reported by the manager closes the dialog, and Hide removes both hooks again.
 * Purchase hands the stored info back to MissingManager. If the font is replaced while the dialog
 * is open, the rows and button are built again from the same stored info.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using PathologicalGames;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class MissingView : DialogView
    {
        /// <summary>
        /// Set in Awake, so it refers to the last MissingView that was awakened.
        /// </summary>
        public static MissingView instance;
        public RectTransform itemsContainter;
        public TextMeshProUGUI buttonText;
        public Image buttonImage;

        public Sprite payButtonSprite;
        public Sprite buyGemsSprite;
        private MissingInfo _currentInfo;

        [SerializeField] private FontReplace _fontReplace;

        /// <summary>
        /// Rows spawned from the "views" pool for the current info; ClearItems returns them all to
        /// the pool before a rebuild.
        /// </summary>
        private List<MissingItem> viewList = new List<MissingItem>();

        public MissingView() : base()
        {

        }

        protected override void Awake()
        {
            base.Awake();

            instance = this;
        }

        public override void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Does nothing at all when info.canBuy is false: no dialog opens, no listener is added and
        /// the stored info is not replaced.
        /// </summary>
        public void Show(MissingInfo info)
        {
            if (!info.canBuy)
            {
                return;
            }

            // The dialog camera is used when the explore view or the build view is open, so the
            // dialog renders over those screens.
            useDialogCamera = Game.ExploreView.IsOpen || Game.BuildView.IsOpen;
            dialogCanvas.SetDialogCamera(useDialogCamera, disableUICamera);

            // Removing the listener before adding it keeps a second Show call from registering
            // OnChange twice.
            MissingManager.instance.OnChange.RemoveListener(OnChange);
            MissingManager.instance.OnChange.AddListener(OnChange);
            // The font component calls back into AddItems, so replacing the font rebuilds the rows
            // and button text with the new font.
            _fontReplace.callback = ReplaceCallback;

            // Stored first because both ReplaceCallback and Purchase read _currentInfo and not the
            // argument.
            _currentInfo = info;
            Show();
            // Runs after Show so the rows are spawned into a container that is already on screen.
            AddItems(_currentInfo);
        }

        /// <summary>
        /// Closes the dialog on any change the manager reports; the changed info itself is ignored.
        /// </summary>
        private void OnChange(MissingInfo info)
        {
            Hide();
        }

        public void Purchase()
        {
            MissingManager.instance.Purchase(_currentInfo);
        }

        /// <summary>
        /// Unhooks the manager event and the font callback before the base hide, so a closed dialog
        /// is not rebuilt or closed again.
        /// </summary>
        public override void Hide()
        {
            MissingManager.instance.OnChange.RemoveListener(OnChange);
            _fontReplace.callback = null;

            base.Hide();
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();
        }

        private void ReplaceCallback()
        {
            AddItems(_currentInfo);
        }

        /// <summary>
        /// Every caller in this file passes _currentInfo, so the null check on _currentInfo.prices
        /// and the loop over info.prices read the same list.
        /// </summary>
        private void AddItems(MissingInfo info)
        {
            ClearItems();

            // With no price list, the old rows are cleared but the button sprite and text are left
            // as they were.
            if (_currentInfo.prices == null)
            {
                return;
            }

            for (int i = 0; i < info.prices.Count; i++)
            {
                var ivmod = info.prices[i];

                // The row is parented to itemsContainter and gets its price modifier before
                // Refresh draws it.
                var iv = PoolManager.Pools["views"].Spawn("MissingItem", itemsContainter).GetComponent<MissingItem>();
                iv.Init();
                iv.priceModifier = ivmod;
                iv.Refresh();

                viewList.Add(iv);
            }

            string text = null;

            // The buy-gems button uses the current language's font and localized text; the pay
            // button switches to the "en" font.
            if (info.buyGems)
            {
                if (_fontReplace != null)
                {
                    _fontReplace.Replace(Localization.currentCode);
                }

                buttonImage.overrideSprite = buyGemsSprite;

                text = Localization.Get(206); //buy gems
            }
            else
            {
                if (_fontReplace != null)
                {
                    _fontReplace.Replace("en");
                }

                buttonImage.overrideSprite = payButtonSprite;
                // Shows the absolute whole amount followed by the item's sprite icon; for example,
                // a sum of -25.7 becomes "25" plus the icon tag.
                text = string.Format("{0}<i><b><sprite name={1}></b></i>", (int)Mathf.Abs(info.sum.Current), info.sum.Item.IconInfo.IconId);
            }


            // Only a fallback: if the text came out empty, it falls back to the buy-gems label and
            // the current language's font.
            if (string.IsNullOrEmpty(text))
            {
                text = Localization.Get(206);

                if (_fontReplace != null)
                {
                    _fontReplace.Replace(Localization.currentCode);
                }
            }

            buttonText.text = text;
        }

        private void ClearItems()
        {
            if (viewList.Count == 0)
            {
                return;
            }

            // Walks backwards so that RemoveAt(i) does not shift rows that have not yet been
            // despawned.
            for (int i = viewList.Count - 1; i >= 0; i--)
            {
                var iv = viewList[i];
                PoolManager.Pools["views"].Despawn(iv.transform);
                viewList.RemoveAt(i);
            }
        }
    }
}
