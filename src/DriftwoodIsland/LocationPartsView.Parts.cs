/*
 * Hides the bar container, shows the part container only when there are parts, and gives each slot
 * image the sprite of the part at its index, chosen by SlotSprite.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland {
	public partial class LocationPartsView {
		private void RefreshParts () {
			if (barContainer.gameObject.activeSelf) {
				barContainer.gameObject.SetActive (false);
			}
			hasParts = parts != null && parts.Count > 0;
			if (partContainer.gameObject.activeSelf != hasParts) {
				partContainer.gameObject.SetActive (hasParts);
			}
			// Slots past the end of the parts get noSprite.
			for (int i = 0; slotImages != null && i < slotImages.Count; i++) {
				slotImages[i].sprite = SlotSprite (parts != null && i < parts.Count ? parts[i] : null);
			}
		}

		private Sprite SlotSprite (ItemAmount part) {
			if (part == null || part.Item == null) {
				return noSprite;
			}
			// Current 3 against max 3 counts as shown.
			if (part.Item.Amount != null && part.Item.Amount.Current >= part.Max) {
				return shownSprite;
			}
			if (canShowUnknown && part.Item.IsLocked ()) {
				return unknownSprite;
			}
			return hiddenSprite;
		}
	}
}
