/*
 * A pack that unlocks a character together with a hat and a tool. Init looks up the person, then
 * the hat, then the tool, and stops at the first one that is missing or not sealed. OnPurchase
 * fetches any missing reference again, unlocks all three, refreshes the people and forage views,
 * marks the pack bought and not discounted, saves, and shows a toast. PackItems lists the hat, the
 * tool and the character.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	[System.Serializable]
	public class ValuePackThreeData : ValuePackData
	{
		/// <summary>
		/// Collection ids resolved into person, hatForage and toolForage.
		/// </summary>
		[SerializeField] private string getCharacterId;
		[SerializeField] private string getHatId;
		[SerializeField] private string getToolId;
		
		public Person person;
		public Forage hatForage;
		public Forage toolForage;

		public Sprite packIcon;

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

		public override string BundleDescription => Localization.Get(580);

		public override Person Person => person;

		public override void Init()
		{
			base.Init();

			person = Data.Collection.GetObject<Person>(getCharacterId);
			// If the person is missing or not sealed, the hat and tool stay unassigned.
			if (person == null || !person.IsSealed())
				return;

			hatForage = Data.Collection.GetObject<Forage>(getHatId);
			if (hatForage == null || !hatForage.IsSealed())
				return;

			toolForage = Data.Collection.GetObject<Forage>(getToolId);
			if (toolForage == null || !toolForage.IsSealed())
				return;
		}

		/// <summary>
		/// Each reference is fetched again if it is null, and then Unlock is called directly, so
		/// every id must resolve.
		/// </summary>
		public override void OnPurchase()
		{
			if (person == null)
				person = Data.Collection.GetObject<Person>(getCharacterId);
			person.Unlock();

			if (hatForage == null)
				hatForage = Data.Collection.GetObject<Forage>(getHatId);
			hatForage.Unlock();

			if (toolForage == null)
				toolForage = Data.Collection.GetObject<Forage>(getToolId);
			toolForage.Unlock();

			Game.PeopleView.Refresh();
			Game.ForageView.Refresh();

			settings.isBought = true;
			settings.isDiscounted = false;
			Save();

			// Format arguments are the coloured person title, the tool title and the hat title, in
			// that order.
			var message = string.Format(Localization.Get(581), "<#E04349>" + person.DescriptionInfo.Title
				+ "</color>", toolForage.DescriptionInfo.Title, hatForage.DescriptionInfo.Title);
			ToastView.AddToastMessage(message, 2.5f);

			AudioController.Play("reward_collect");
		}

		/// <summary>
		/// Dereferences all three objects, so Init must have found each one sealed.
		/// </summary>
		public override List<PackItemData> PackItems
		{
			get
			{
				var items = new List<PackItemData>()
				{
					new PackItemData() {title = Localization.Get(hatForage.DescriptionInfo.TitleId), description = null, iconId = hatForage.IconInfo.IconId },
					new PackItemData() {title = Localization.Get(toolForage.DescriptionInfo.TitleId), description = null, iconId = toolForage.IconInfo.IconId },
					new PackItemData() {title = Localization.Get(person.DescriptionInfo.TitleId), description = null, iconId = packIcon != null ? packIcon.name : null },
				};

				return items;
			}
		}
	}
}
