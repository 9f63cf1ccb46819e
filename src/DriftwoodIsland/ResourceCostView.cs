/*
 * Shows one resource cost. Setting ItemAmount stores it and runs Refresh. A paid entry hides the
 * view. An unpaid entry gets a signed change and an icon chosen by whether current stock covers
 * the cost: positive Max with the plain icon id when it does, negative Max with the "_bp"-suffixed
 * id when it does not. Highlight punches the container's scale for the short-of-stock case.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace DriftwoodIsland {
	public class ResourceCostView : ChangableStatView {
		protected ItemAmount itemAmount;
        [SerializeField] protected RectTransform container;

        public ItemAmount ItemAmount {
			set {
				itemAmount = value;
				Refresh ();
			}
		}

		public override void Refresh () {
			base.Refresh ();
            
            // When the entry is paid and visible, the view hides and returns before any icon work.
            if (itemAmount.IsFull() && gameObject.activeSelf) {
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
                // The cost is covered, so change is the positive Max.
                change = itemAmount.Max; 
                iconImage.sprite = Data.Collection.GetIcon(itemAmount.Item.IconInfo.IconId, Data.Collection.IconType.Id);
            }
            else if (!IsAvailable(itemAmount) && !IsPayed(itemAmount))
            {
                change = -itemAmount.Max;
                iconImage.sprite = Data.Collection.GetIcon(itemAmount.Item.IconInfo.IconId + "_bp", Data.Collection.IconType.Id);
            }

            else if (IsPayed(itemAmount) && gameObject.activeSelf) gameObject.SetActive(false);

            DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
        }

        public void Highlight()
        {
            // Skipped while a tween is already playing on the container, so repeated calls do not
            // stack punches.
            if (!IsAvailable(itemAmount) && !IsPayed(itemAmount) && !DOTween.IsTweening(container))
            {
                container.DOPunchScale(new Vector3(0.5f, 0.5f, 1f), 0.5f, 1, 0f).SetEase(Ease.InOutQuart);
            }
        }

        protected bool IsAvailable(ItemAmount itemAmount)
        {
            // Available means current stock is at least Max. For example, Max 5 with 5 in stock
            // counts as available.
            return itemAmount.Max <= itemAmount.Item.Amount.Current;
        }

        /// <summary>
        /// Paid is defined entirely by ItemAmount.IsFull.
        /// </summary>
        protected bool IsPayed(ItemAmount itemAmount)
        {
            return itemAmount.IsFull();
        }
    }
}
