/*
 * Sells a bundle that unlocks three things: a character (Person), a Forage item and a Labor item,
 * each named by a serialized id. Init resolves them in that order and stops at the first one that
 * is missing or not sealed, leaving later fields untouched. OnPurchase looks up again any field
 * that is still null, unlocks all three and refreshes the people, forage and labor views. It then
 * marks the settings as bought and not discounted, saves, and shows a toast naming all three.
 * PackItems lists the weapon, the mech and the character for display.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackFiveData : ValuePackData
    {
        /// <summary>
        /// The ids are private but serialized, so they are set in the inspector and used only for
        /// Collection lookups.
        /// </summary>
        [SerializeField]
        private string getCharacterId;
        [SerializeField]
        private string getWeaponId;
        [SerializeField]
        private string getMechId;
        /// <summary>
        /// Public fields that hold the resolved objects; Init or OnPurchase fills them from the ids
        /// above.
        /// </summary>
        public Person person;
        public Forage weapon;
        public Labor mech;
        /// <summary>
        /// Only the sprite's name is used, as an icon id in PackItems.
        /// </summary>
        public Sprite personPackIcon;
        public Sprite mechPackIcon;

        public override string BundleTitle
        {
            get
            {
                // Falls back to the bundle text alone when the person or its title is not
                // available.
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
                return Localization.Get(645);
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
            // If the person is missing or not sealed, the weapon and mech lookups are skipped.
            if (person == null || !person.IsSealed())
            {
                return;
            }
            weapon = Collection.GetObject<Forage>(getWeaponId);
            if (weapon == null || !weapon.IsSealed())
            {
                return;
            }
            mech = Collection.GetObject<Labor>(getMechId);
            if (mech == null || !mech.IsSealed())
            {
                return;
            }
        }

        public override void OnPurchase()
        {
            // Each lookup is repeated only when the field is null, which covers an Init that
            // stopped early.
            if (person == null)
            {
                person = Collection.GetObject<Person>(getCharacterId);
            }
            person.Unlock();
            if (weapon == null)
            {
                weapon = Collection.GetObject<Forage>(getWeaponId);
            }
            weapon.Unlock();
            if (mech == null)
            {
                mech = Collection.GetObject<Labor>(getMechId);
            }
            mech.Unlock();

            // All three views are refreshed because the purchase changes people, forage and labor.
            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.LaborView.Refresh();

            // The flags are set before Save so that the stored state records the purchase.
            this.settings.isBought = true;
            this.settings.isDiscounted = false;
            this.Save();

            // Text 581 gets the colored character title, then the weapon title, then the mech
            // title.
            string result = string.Format(Localization.Get(581), "<#E04349>" + person.DescriptionInfo.Title + "</color>", weapon.DescriptionInfo.Title, mech.DescriptionInfo.Title);

            ToastView.AddToastMessage(result, 2.5f);

            AudioController.Play("reward_collect");
        }

        /// <summary>
        /// A new list is built per get and reads all three fields, so they must already be
        /// resolved.
        /// </summary>
        public override System.Collections.Generic.List<PackItemData> PackItems
        {
            get
            {
                return new System.Collections.Generic.List<PackItemData>()
                {
                    new PackItemData()
                    {
                        // Hyphens are removed from the weapon's localized title; its icon comes
                        // from IconInfo, while the mech and person entries use sprite names, or
                        // null when no sprite is set.
                        title = Localization.Get(weapon.DescriptionInfo.TitleId).Replace("-", string.Empty),
                        description = null,
                        iconId = weapon.IconInfo.IconId
                    },
                    new PackItemData()
                    {
                        title = Localization.Get(mech.DescriptionInfo.TitleId),
                        description = null,
                        iconId = mechPackIcon != null ? mechPackIcon.name : null
                    },
                    new PackItemData()
                    {
                        title = Localization.Get(person.DescriptionInfo.TitleId),
                        description = null,
                        iconId = personPackIcon != null ? personPackIcon.name : null
                    }
                };
            }
        }
    }
}
