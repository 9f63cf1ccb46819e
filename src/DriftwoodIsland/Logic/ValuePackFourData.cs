/*
 * Sells a bundle that unlocks a character (Person) and two Forage items, using the serialized ids
 * getCharacterId, getHatId and getToolId. Init resolves them in order and stops at the first that
 * is missing or not sealed. OnPurchase looks up any field still null, unlocks all three and
 * refreshes the people and forage views. It then marks the settings as bought and not discounted,
 * saves, and shows a toast naming the three. PackItems lists both Forage items and then the
 * character.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackFourData : ValuePackData
    {
        /// <summary>
        /// Serialized private ids, set in the inspector and used only for Collection lookups.
        /// </summary>
        [SerializeField]
        private string getCharacterId;
        [SerializeField]
        private string getHatId;
        [SerializeField]
        private string getToolId;
        /// <summary>
        /// Public fields that hold the resolved objects; Init or OnPurchase fills them.
        /// </summary>
        public Person person;
        /// <summary>
        /// Resolved from getHatId; toolTwoForage is resolved from getToolId.
        /// </summary>
        public Forage toolOneForage;
        public Forage toolTwoForage;
        public Sprite packIcon;

        public override string BundleTitle
        {
            get
            {
                // Falls back to the bundle text alone when the person or its title is missing.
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
                return Localization.Get(592);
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
            // When the person is missing or not sealed, neither Forage item is looked up.
            if (person == null || !person.IsSealed())
            {
                return;
            }
            toolOneForage = Collection.GetObject<Forage>(getHatId);
            if (toolOneForage == null || !toolOneForage.IsSealed())
            {
                return;
            }
            toolTwoForage = Collection.GetObject<Forage>(getToolId);
            if (toolTwoForage == null || !toolTwoForage.IsSealed())
            {
                return;
            }
        }

        public override void OnPurchase()
        {
            // Each lookup is repeated only when its field is null, which covers an Init that
            // returned early.
            if (person == null)
            {
                person = Collection.GetObject<Person>(getCharacterId);
            }
            person.Unlock();
            if (toolOneForage == null)
            {
                toolOneForage = Collection.GetObject<Forage>(getHatId);
            }
            toolOneForage.Unlock();
            if (toolTwoForage == null)
            {
                toolTwoForage = Collection.GetObject<Forage>(getToolId);
            }
            toolTwoForage.Unlock();

            // Only the people and forage views are refreshed, matching the two kinds of things
            // unlocked.
            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();

            // The flags are set before Save so that the purchase is stored.
            this.settings.isBought = true;
            this.settings.isDiscounted = false;
            this.Save();

            // Uses the same text 581 as the other three-item bundle: the colored character title,
            // then the two Forage titles.
            string result = string.Format(Localization.Get(581), "<#E04349>" + person.DescriptionInfo.Title + "</color>", toolOneForage.DescriptionInfo.Title, toolTwoForage.DescriptionInfo.Title);

            ToastView.AddToastMessage(result, 2.5f);

            AudioController.Play("reward_collect");
        }

        /// <summary>
        /// A new list is built on every get; both Forage entries take their icon from IconInfo, and
        /// the character entry uses the sprite name or null.
        /// </summary>
        public override System.Collections.Generic.List<PackItemData> PackItems
        {
            get
            {
                return new System.Collections.Generic.List<PackItemData>()
                {
                    new PackItemData()
                    {
                        title = Localization.Get(toolOneForage.DescriptionInfo.TitleId),
                        description = null,
                        iconId = toolOneForage.IconInfo.IconId
                    },
                    new PackItemData()
                    {
                        title = Localization.Get(toolTwoForage.DescriptionInfo.TitleId),
                        description = null,
                        iconId = toolTwoForage.IconInfo.IconId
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
