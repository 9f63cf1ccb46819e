/*
 * Sells a bundle that credits gems, creates potions through BuffHelper and unlocks one character,
 * whose Collection id is in getCharacterId. Init resolves the character. OnPurchase credits the
 * gems, repeats the lookup if needed, unlocks the character and generates the potions. It then
 * refreshes the people, forage and resource views, marks the settings as bought and not
 * discounted, saves, and shows toast text 742 with a sound. PackItems lists gems, potions and the
 * character for display.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackSaraData : ValuePackData
    {
        /// <summary>
        /// Id used by Init and OnPurchase to look up the Person in Collection.
        /// </summary>
        public string getCharacterId;
        public int getGemsAmount;
        public int getPotionAmount;
        /// <summary>
        /// Passed as the first argument, with getPotionAmount as the second, to
        /// BuffHelper.GenerateBuyerPackPotion.
        /// </summary>
        public int getPotionValue;
        public Sprite packIcon;
        /// <summary>
        /// Hidden in the inspector because it is filled at runtime.
        /// </summary>
        [HideInInspector]
        public Person person;

        public override string BundleTitle
        {
            get
            {
                // Each link is checked so that the title falls back to the bundle text alone.
                if (person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null)
                {
                    return string.Format("{0} {1}", person.DescriptionInfo.Title, Localization.Get(BUNDLE_TRANSLATION_ID));
                }

                return string.Format("{0}", Localization.Get(BUNDLE_TRANSLATION_ID));
            }
        }
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(346);
            }
        }

        public override Person Person
        {
            get
            {
                return this.person;
            }
        }

        public override void Init()
        {
            base.Init();
            person = Collection.GetObject<Person>(getCharacterId);
            if (person == null || !person.IsSealed())
            {
                return;
            }
        }

        public override void OnPurchase()
        {
            base.OnPurchase();

            // Credits the configured gem count as a Buy change before the character is unlocked.
            ItemExtension.Change(Collection.GetObject<Resource>("resource_gem"), new DriftwoodIsland.Data.Change()
            {
                current = getGemsAmount,
            }, ResourceChangeType.Buy, "ValuePack purchase", null);
            // Covers a purchase made before Init has resolved the character.
            if (person == null)
            {
                person = Collection.GetObject<Person>(getCharacterId);
            }

            person.Unlock();

            BuffHelper.GenerateBuyerPackPotion(getPotionValue, getPotionAmount);

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.ResourcesView.Refresh();

            // The flags are set before Save so that the stored state records the purchase.
            this.settings.isBought = true;
            this.settings.isDiscounted = false;
            this.Save();

            // Text 742 receives the colored character title, the gem count and the potion count,
            // in that order.
            string result = string.Format(Localization.Get(742), "<#E04349>" + person.DescriptionInfo.Title + "</color>", getGemsAmount, getPotionAmount);

            ToastView.AddToastMessage(result, 2.5f);

            AudioController.Play("reward_collect");
        }

        public override System.Collections.Generic.List<PackItemData> PackItems
        {
            get
            {

                // A new list is built on each get; the character entry reads person, so it must
                // already be resolved.
                return new System.Collections.Generic.List<PackItemData>()
                {
                    new PackItemData()
                    {
                        title = Localization.Get(Collection.GetObject<Resource>("resource_gem").DescriptionInfo.TitleId),
                        description = this.getGemsAmount.ToString(),
                        iconId = "gems_bucket"
                    },
                    new PackItemData()
                    {
                        title = Localization.Get(154),
                        description = this.getPotionAmount.ToString(),
                        iconId = "consumables_potion_red"
                    },
                    new PackItemData()
                    {
                        title = Localization.Get(person.DescriptionInfo.TitleId),
                        description = null,
                        iconId = packIcon != null ? packIcon.name : null
                    }
                };
            }
        }
    }
}
