/*
 * A character pack that grants gems, potions and a character. Init loads the saved settings and
 * then looks up the Person by getCharacterId. OnPurchase adds gems, unlocks that person, creates
 * potions through BuffHelper, refreshes the people, forage and resource views, marks the pack
 * bought and not discounted, saves, and shows a toast.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	[System.Serializable]
	public class ValuePackOneData : ValuePackData
	{
		/// <summary>
		/// Collection id of the character that this pack unlocks.
		/// </summary>
		public string getCharacterId;

		public int getGemsAmount;

		public int getPotionAmount;

		/// <summary>
		/// Passed, together with getPotionAmount, to BuffHelper.GenerateBuyerPackPotion.
		/// </summary>
		public int getPotionValue;

		public Sprite packIcon;

		[HideInInspector]
		public Person person;

		public override string BundleTitle
		{
			get
			{
				// Falls back to the bare bundle word when the person or its title is missing.
				if (person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null)
					return $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}";
				else
					return $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
			}
		}

		public override string BundleDescription => Localization.Get(346);

		public override Person Person => person;

		public override void Init()
		{
			base.Init();

			person = Data.Collection.GetObject<Person>(getCharacterId);
			if (person != null && person.IsSealed())
			{

			}
		}

		public override void OnPurchase()
		{
			// The base OnPurchase does nothing.
			base.OnPurchase(); 
			Data.Collection.GetObject<Resource>("resource_gem").Change(new Change(){current = getGemsAmount}, ResourceChangeType.Buy, "ValuePack purchase");

			// Looks the person up again if Init did not set it; Unlock is then called directly, so
			// the id must resolve.
			if (person == null)
				person = Data.Collection.GetObject<Person>(getCharacterId);
			person.Unlock();

			BuffHelper.GenerateBuyerPackPotion(getPotionValue, getPotionAmount);
			Game.PeopleView.Refresh();
			Game.ForageView.Refresh();
			Game.ResourcesView.Refresh();

			settings.isBought = true;
			settings.isDiscounted = false;
			Save();

			// Format arguments are the coloured character title, the gem amount and the potion
			// amount, in that order.
			var message = string.Format(Localization.Get(185), "<#E04349>" + person.DescriptionInfo.Title
				+ "</color>", getGemsAmount, getPotionAmount);
			ToastView.AddToastMessage(message, 2.5f);

			AudioController.Play("reward_collect");
		}

		/// <summary>
		/// Three rows, for gems, potions and the character; the character row reads person
		/// directly, so the person must have been found.
		/// </summary>
		public override List<PackItemData> PackItems
		{
			get
			{
				var items = new List<PackItemData>()
				{
					new PackItemData() {title = Localization.Get(Data.Collection.GetObject<Resource>("resource_gem").DescriptionInfo.TitleId), description = getGemsAmount.ToString(), iconId = "gems_bucket" },
					new PackItemData() {title = Localization.Get(154), description = getPotionAmount.ToString(), iconId = "consumables_potion_red" },
					new PackItemData() {title = Localization.Get(person.DescriptionInfo.TitleId), description = null, iconId = packIcon != null ? packIcon.name : null },
				};

				return items;
			}
		}
	}
}
