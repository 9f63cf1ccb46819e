/*
 * Displays one item modifier as a tile with an amount label and four corner images styled by
 * rarity. Setting Rarity immediately swaps the corner sprites. Refresh, layered on the container
 * base, writes the modifier's current value as a whole number.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class EssenceItemView : ContainerView<ItemModifier>
    {


        /// <summary>
        /// The four corner images; only the top-right corner gets the "big" sprite variant.
        /// </summary>
        [Header("Corners")]
        [SerializeField] private Image cornerTR;
        [SerializeField] private Image cornerBR;
        [SerializeField] private Image cornerBL;
        [SerializeField] private Image cornerTL;

        /// <summary>
        /// Big and small sprites per rarity, selected in RefreshCorners.
        /// </summary>
        [Space]
        [SerializeField] private Sprite cornerEpicBig;
        [SerializeField] private Sprite cornerRareBig;
        [SerializeField] private Sprite cornerCommonBig;

        [SerializeField] private Sprite cornerEpicSmall;
        [SerializeField] private Sprite cornerRareSmall;
        [SerializeField] private Sprite cornerCommonSmall;

        [Header("Text")]
        [SerializeField] private TextMeshProUGUI amountText;

        protected RarityType rarity;
        public RarityType Rarity
        {
            get { return rarity; }
            // Setting the property, even to the same value, always reapplies the corner sprites.
            set
            {
                rarity = value;
                RefreshCorners();
            }
        }

        public void RefreshCorners()
        {
            // Uses overrideSprite, so the Image's own sprite stays as assigned and only the
            // displayed sprite changes. A rarity other than COMMON, RARE or EPIC leaves the
            // corners as they were.
            switch (Rarity)
            {
                case RarityType.COMMON:
                    cornerTR.overrideSprite = cornerCommonBig;
                    cornerBR.overrideSprite = cornerCommonSmall;
                    cornerBL.overrideSprite = cornerCommonSmall;
                    cornerTL.overrideSprite = cornerCommonSmall;
                    break;
                case RarityType.RARE:
                    cornerTR.overrideSprite = cornerRareBig;
                    cornerBR.overrideSprite = cornerRareSmall;
                    cornerBL.overrideSprite = cornerRareSmall;
                    cornerTL.overrideSprite = cornerRareSmall;
                    break;
                case RarityType.EPIC:
                    cornerTR.overrideSprite = cornerEpicBig;
                    cornerBR.overrideSprite = cornerEpicSmall;
                    cornerBL.overrideSprite = cornerEpicSmall;
                    cornerTL.overrideSprite = cornerEpicSmall;
                    break;
            }
        }

        override public void Refresh()
        {
            base.Refresh();

            // Floors rather than rounds: a Current of 2.9 shows "2", and -0.5 shows "-1".
            int amount = Mathf.FloorToInt(model.Current);

            amountText.text = amount.ToString();
        }
    }
}
