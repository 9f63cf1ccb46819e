/*
 * Small variant of the cost view. It runs the base Refresh, then repeats the same checks with
 * "_min" and "_min_bp" icon ids, so its own sprite replaces the one the base chose.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;



namespace DriftwoodIsland {
    public class ResourceCostViewSmall : ResourceCostView {
        public override void Refresh()
        {
            // The base call already sets change and an icon. The branches below set them again,
            // and the later values stand.
            base.Refresh();

            if (itemAmount.IsFull() && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                return;
            }

            if (!itemAmount.IsFull() && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (!itemAmount.IsFull() && !gameObject.activeSelf) gameObject.SetActive(true);

            if (IsAvailable(itemAmount) && !IsPayed(itemAmount))
            {
                change = itemAmount.Max;
                iconImage.sprite = Data.Collection.GetIcon(itemAmount.Item.IconInfo.IconId + "_min", Data.Collection.IconType.Id);
            }
            else if (!IsAvailable(itemAmount) && !IsPayed(itemAmount))
            {
                change = -itemAmount.Max;
                iconImage.sprite = Data.Collection.GetIcon(itemAmount.Item.IconInfo.IconId + "_min_bp", Data.Collection.IconType.Id);
            }

            else if (IsPayed(itemAmount) && gameObject.activeSelf) gameObject.SetActive(false);

            // Resizes to the small sprite that was set last.
            DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
        }
    }
}
