/*
 * Shows a part reward in the shop: the gain count as text such as "3x", and the part's icon at
 * twice its sprite size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DriftwoodIsland
{
	public class PartShopItemView : ShopItemView<Data.ShopItem>
	{
		public override void Refresh()
		{
			base.Refresh ();

			priceText.text = costGain.gainValue + "x";

			// Set part icon at double sprite size
			var part = Data.Collection.GetObject<Data.Base> (costGain.gainId);
			icon.sprite = Data.Collection.GetIcon<Data.Base>(part, Data.Collection.IconType.Id);
			// A sprite rect of 32 by 32 gives a 64 by 64 icon.
			icon.rectTransform.sizeDelta = new Vector2 (icon.sprite.rect.width * 2f, icon.sprite.rect.height * 2f);
		}

		[SerializeField]
		protected TextMeshProUGUI priceText;
		[SerializeField]
		protected Image icon;
	}
}
