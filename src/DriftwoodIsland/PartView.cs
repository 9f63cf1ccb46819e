/*
 * Shows one Part's icon at the sprite's pixel size, with its current amount as text.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland;

namespace DriftwoodIsland {
public class PartView : ContainerView<Part> {

	[SerializeField] protected Image icon;
	[SerializeField] protected TextMeshProUGUI amountText;



	public override void Refresh () {
		base.Refresh ();
		if (model == null) {
			return;
		}
		icon.sprite = Collection.GetIcon<Part> (model, Collection.IconType.Id);

		// If no icon is found the method returns early, so the size and amount text keep their
		// previous values.
		if (icon.sprite == null) {
			return;
		}
		icon.rectTransform.sizeDelta = new Vector2 (icon.sprite.rect.width, icon.sprite.rect.height);

		amountText.text = model.Amount.Current.ToString ();
	}

}
}
