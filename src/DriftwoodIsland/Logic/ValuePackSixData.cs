/*
 * A pack that unlocks a labor, a wig and a weapon, and shows a person among its items. While
 * ValuePackManager reports the Valentine discount, the title, SKU, price and discount switch to
 * fixed values; otherwise the base lookups are used. Init resolves the objects in a chain that
 * stops at the first one that is missing or not sealed, and OnPurchase unlocks the three items,
 * refreshes the views, saves and shows a toast.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	[System.Serializable]
	public class ValuePackSixData : ValuePackData
	{
		[SerializeField] private string getLaborId;

		[SerializeField] private string getWigId;

		[SerializeField] private string getWeaponId;

		/// <summary>
		/// Looked up as a Mech and stored in the Person field.
		/// </summary>
		[SerializeField] private string getPersonId;
		
		public Labor labor;

		public Forage wig;

		public Forage weapon;

		public Sprite packIcon;

		private Person person;

		public override string BundleTitle
		{
			get
			{
				if (ValuePackManager.instance.IsDuringValentineDiscount())
					return $"{Localization.Get(770)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";
				else
					return $"{Localization.Get(659)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";
			}
		}

		public override string BundleDescription => Localization.Get(658);

		public override Person Person => person;

		public override string Discount
		{
			get
			{
				// During the Valentine discount the percentage is fixed rather than worked out
				// from store prices.
				if (ValuePackManager.instance.IsDuringValentineDiscount())
					return "14%";
				else
					return base.Discount;
			}
		}

		public override string Sku
		{
			get
			{
				// This fixed id also replaces the key that the base Price and Discount would use.
				if (ValuePackManager.instance.IsDuringValentineDiscount())
					return "valuepack.valentine.discount";
				else
					return base.Sku;
			}
		}

		public override string Price
		{
			get
			{
				if (ValuePackManager.instance.IsDuringValentineDiscount())
					return "12 元";
				else
					return base.Price;
			}
		}

		public override void Init()
		{
			base.Init();

			labor = Data.Collection.GetObject<Labor>(getLaborId);
			// Each lookup runs only if the previous object exists and is sealed; if the labor is
			// not sealed, wig, weapon and person all stay unassigned.
			if (labor == null || !labor.IsSealed())
				return;

			wig = Data.Collection.GetObject<Forage>(getWigId);
			if (wig == null || !wig.IsSealed())
				return;

			weapon = Data.Collection.GetObject<Forage>(getWeaponId);
			if (weapon == null || !weapon.IsSealed())
				return;

			// Reached only when the labor, wig and weapon are all sealed.
			person = Data.Collection.GetObject<Mech>(getPersonId);
		}

		public override void OnPurchase()
		{
			// Each missing reference is fetched again before Unlock; the person is not unlocked
			// here.
			if (labor == null)
				labor = Data.Collection.GetObject<Labor>(getLaborId);
			labor.Unlock();

			if (weapon == null)
				weapon = Data.Collection.GetObject<Forage>(getWeaponId);
			weapon.Unlock();

			if (wig == null)
				wig = Data.Collection.GetObject<Forage>(getWigId);
			wig.Unlock();

			Game.PeopleView.Refresh();
			Game.ForageView.Refresh();
			Game.LaborView.Refresh();

			settings.isBought = true;
			settings.isDiscounted = false;
			Save();

			// Format arguments are the coloured labor title, the wig title and the weapon title.
			var message = string.Format(Localization.Get(581), $"<#E04349>{labor.DescriptionInfo.Title}</color>"
				, wig.DescriptionInfo.Title, weapon.DescriptionInfo.Title);
			ToastView.AddToastMessage(message, 2.5f);

			AudioController.Play("reward_collect");
		}

		public override List<PackItemData> PackItems
		{
			get
			{
				var items = new List<PackItemData>();

				// Hyphens are removed from the weapon title, so "A-B" becomes "AB"; these rows
				// need weapon, wig and person all set by Init.
				items.Add(new PackItemData() {title = Localization.Get(weapon.DescriptionInfo.TitleId).Replace("-", string.Empty) , description = null, iconId = weapon.IconInfo.IconId });
				items.Add(new PackItemData() {title = Localization.Get(wig.DescriptionInfo.TitleId), description = null, iconId = wig.IconInfo.IconId });
				items.Add(new PackItemData() {title = Localization.Get(person.DescriptionInfo.TitleId), description = null, iconId = packIcon != null ? packIcon.name : null });

				return items;
			}
		}
	}
}
