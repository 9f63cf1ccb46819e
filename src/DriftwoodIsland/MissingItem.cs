/*
 * Shows an item icon and an amount for one entry. Init resets both modifiers to null. Refresh
 * draws only when priceModifier is set, using the icon of its item at the sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using TMPro;
namespace DriftwoodIsland {
    public class MissingItem : BasicView {
        
        public Image image;
        public TextMeshProUGUI text;
        
        public ItemModifier itemModifier;

        public ItemModifier priceModifier;

        public override void Init() {
            
            base.Init();
            
            itemModifier = null;
            
            priceModifier = null;
        }
        
        public override void Refresh() {
            
            base.Refresh();
            
            if (priceModifier != null) {
                image.overrideSprite = Collection.GetIcon(priceModifier.Item);
                DisplayUtil.SetNativeSizeFromSprite(image, image.overrideSprite);
                // The amount is shown as the absolute value cut to an int: a Current of −12.7
                // shows 12.
                text.text = ((int)Mathf.Abs(priceModifier.Current)).ToString();
            }
        }
        
        public override void Clear() {
            base.Clear();
        }
    }
}
