/*
 * A pack that grants only gems. On purchase it refreshes the resource view, marks the pack bought
 * and not discounted, saves, adds gemAmount to the "resource_gem" resource, and then shows a toast
 * and plays a sound.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	[System.Serializable]
	public class ValuePackGemData : ValuePackData
	{
		public Sprite packIcon;

		public int gemAmount;

		public override string BundleTitle => $"{Localization.Get(120)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";

		public override string BundleDescription => Localization.Get(658);

		public override void Init()
		{
			base.Init();
		}

		public override void OnPurchase()
		{
			Game.ResourcesView.Refresh();

			settings.isBought = true;
			settings.isDiscounted = false;
			Save();

			// The change carries gemAmount as its current value, and Resource.Change applies it as
			// a buy.
			Change gemAmountChange = new Change() { current = gemAmount};
			Data.Collection.GetObject<Resource>("resource_gem").Change(gemAmountChange, ResourceChangeType.Buy, "ValuePack purchase");

			var message = string.Format(Localization.Get(212), gemAmount);
			ToastView.AddToastMessage(message, 2.5f);

			AudioController.Play("reward_collect");
		}

		/// <summary>
		/// A new single-row list is built on each read; packIcon must be assigned, because its name
		/// is used as the icon id.
		/// </summary>
		public override List<PackItemData> PackItems
		{
			get
			{
				var items = new List<PackItemData>()
				{
					new PackItemData() {title = Localization.Get(Data.Collection.GetObject<Resource>("resource_gem").DescriptionInfo.TitleId), description = gemAmount.ToString(), iconId = packIcon.name },
				};

				return items;
			}
		}
	}
}
