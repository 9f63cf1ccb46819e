/*
 * A gem pack whose amount comes from a shop entry. Init resolves shopItemId through ShopManager
 * into a ShopCostGain. OnPurchase marks the pack bought and not discounted, saves, applies the
 * entry's gain modifier to the "resource_gem" resource, and shows a toast with the amount.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	[System.Serializable]
	public class ValuePackSevenData : ValuePackData
	{
		public string shopItemId;

		public Sprite packIcon;
		
		[HideInInspector]
		public ShopCostGain shopCostGain;

		public override string BundleTitle => $"{Localization.Get(120)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";

		public override string BundleDescription => Localization.Get(658);

		public override void Init()
		{
			base.Init();
			var shopItem = ShopManager.instance.Get(shopItemId);
			// Init must run before OnPurchase or PackItems, because both dereference shopCostGain.
			shopCostGain = ShopManager.instance.Get(shopItem);
		}

		public override void OnPurchase()
		{
			Game.ResourcesView.Refresh();

			settings.isBought = true;
			settings.isDiscounted = false;
			Save();

			Data.Collection.GetObject<Resource>("resource_gem").Change(shopCostGain.GainItemModifier.Add(), ResourceChangeType.Buy, "ValuePack purchase");

			// The toast shows Current cast to int, so any fractional part is dropped.
			var message = string.Format(Localization.Get(212), (int)shopCostGain.GainItemModifier.Current);
			ToastView.AddToastMessage(message, 2.5f);

			AudioController.Play("reward_collect");
		}

		/// <summary>
		/// The gem row's amount is the current value from GainItemModifier.Add(), cast to int.
		/// </summary>
		public override List<PackItemData> PackItems
		{
			get
			{
				var items = new List<PackItemData>()
				{
					new PackItemData() {title = Localization.Get(Data.Collection.GetObject<Resource>("resource_gem").DescriptionInfo.TitleId), description = ((int) shopCostGain.GainItemModifier.Add().current).ToString(), iconId = "gems_bucket" },
				};

				return items;
			}
		}
	}
}
