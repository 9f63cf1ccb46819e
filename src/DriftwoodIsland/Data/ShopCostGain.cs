/*
 * Builds the cost/gain data for one shop entry from the entry's XML, and can override its prices
 * with global settings first. The constructor takes the first child of the parsed shop content as
 * the root. When CookBookVersion.Tag is empty, it rewrites the gain or cost value of known entry
 * ids through ModifyGain or ModifyCost. Only after those edits does it call the base Prepare, so
 * the parsed fields and modifiers reflect the overridden numbers. It then exposes the first item
 * modifier from the cost side and a separately built item modifier for the gain.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Data
{
    public class ShopCostGain : CostGain
    {

        #region Variable Decleration

        /// <summary>
        /// First ItemModifier found among Modifiers after Prepare, or null if the cost side has
        /// none.
        /// </summary>
        public ItemModifier CostItemModifier;
        /// <summary>
        /// Built directly from gainId and gainValue, not from the gain element's children; null
        /// when gainId is missing.
        /// </summary>
        public ItemModifier GainItemModifier;
        protected ShopItem shopItem;
        #endregion

        #region Constructor
        static Dictionary<string, int> sk = new Dictionary<string, int>{
            {"8f2ee", 499 },
            {"9447f", 499 },
            {"d57f2", 499 },
						{"3127e", 399 },
            {"441c2", 399 },
            {"5c592", 399 },
            {"941b7", 399 },
            {"307fc", 399 },
            {"e257f", 399 },
            {"12574", 399 },
            {"d12b2", 399 },
            {"cabe1", 199 },
        };
        /// <summary>
        /// A null shopItem returns early after Init, leaving content, origin and every parsed field
        /// empty.
        /// </summary>
        public ShopCostGain(ShopItem shopItem, Base origin = null)
        {
            this.Init();
            this.shopItem = shopItem;
            if (this.shopItem != null)
            {
                // FirstChild of the parsed document becomes the root, so its direct children must
                // be the cost and gain elements Prepare looks for.
                content = Collection.Factory.CreateXmlDocument(this.shopItem.Content).FirstChild;
            }
            else
            {
                return;
            }
            this.origin = origin;

            // Overrides apply only while the tag is null or empty, and ids not listed keep their
            // values from the XML. Gem entries change the gain, and person entries change the
            // cost.
            if (String.IsNullOrEmpty(Collection.GameData.CookBookVersion.Tag))
            {
              switch (this.shopItem.Id)
              {
                case "gem_shop_item_1":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_1));
                  break;
                case "gem_shop_item_2":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_2));
                  break;
                case "gem_shop_item_3":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_3));
                  break;
                case "gem_shop_item_4":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_4));
                  break;
                case "gem_shop_item_5":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_5));
                  break;
                case "gem_shop_item_6":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_6));
                  break;
                case "gem_shop_item_7":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_7));
                  break;
                case "gem_shop_item_disc_05":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_1));
                  break;
                case "gem_shop_item_disc_10":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_2));
                  break;
                case "gem_shop_item_disc_20":
                  this.ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_3));
                  break;
                case "person_shop_item_monkey":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_MONKEY));
                  break;
                case "person_shop_item_hank":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_HANK));
                  break;
                case "person_shop_item_bear":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_BEAR));
                  break;
                case "person_shop_item_sara":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_SARA));
                  break;
                case "person_shop_item_voltaire":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_VOLTAIRE));
                  break;
                case "person_shop_item_willy":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_WILLY));
                  break;
                case "person_shop_item_lucy":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_LUCY));
                  break;
                case "person_shop_item_jonathan":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_JONATHAN));
                  break;
                case "person_shop_item_joseph":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_JOSEPH));
                  break;
                case "person_shop_item_teddy":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_TEDDY));
                  break;
                case "person_shop_item_brunhild":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_BRUNHILD));
                  break;
                case "person_shop_item_flake":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_FLAKE));
                  break;
                case "person_shop_item_charon":
                  this.ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_CHARON));
                  break;
              }
            }

            // Must follow the overrides, because Prepare reads the attributes these edits wrote
            // and builds modifiers from the edited itemModifier elements.
            this.Prepare();

            if (this.Modifiers != null)
            {
                // Keeps the first modifier that casts to ItemModifier; energy and skill modifiers
                // are passed over.
                foreach (Modifier modifier in this.Modifiers)
                {
                    CostItemModifier = modifier as ItemModifier;
                    if (CostItemModifier != null)
                        break;
                }
            }

            if (!string.IsNullOrEmpty(gainId))
            {
              GainItemModifier = new ItemModifier();
              GainItemModifier.Item = Collection.GetObject<Item>(gainId);
              // float.Parse throws if the gain element has an id but its value attribute is
              // missing or not a number.
              GainItemModifier.Current = float.Parse(gainValue);
            }
        }
        #endregion

        #region Property Definition
        public ShopItem ShopItem
        {
            get { return shopItem; }
        }
        
        
        #endregion

        #region Private Function
        
        /// <summary>
        /// Writes the setting into the gain element and its itemModifier child. For example, gain
        /// 500 sets value to "500" and current to "+500". A zero or negative setting leaves the XML
        /// as loaded, and so does a missing gain element.
        /// </summary>
        private void ModifyGain(int gain)
        {
            if (this.content == null || gain <= 0) return;

            // SelectSingleNode with a bare name matches only a direct child of content named gain,
            // so a nested gain element is not found.
            XmlElement xmlGain = (XmlElement)this.content.SelectSingleNode("gain");
            if (xmlGain != null)
            {
                xmlGain.SetAttribute("value", gain.ToString());
                XmlElement xmlItemModifier = (XmlElement)xmlGain.SelectSingleNode("itemModifier");
                if (xmlItemModifier != null)
                {
                    xmlItemModifier.SetAttribute("current", "+" + gain);
                }
            }
        }

        /// <summary>
        /// Mirror of ModifyGain on the cost element, with a minus sign: cost 250 sets value to
        /// "250" and current to "-250" before Prepare parses the element.
        /// </summary>
        private void ModifyCost(int cost)
        {
            if (this.content == null || cost <= 0) return;

            XmlElement xmlCost = (XmlElement)this.content.SelectSingleNode("cost");
            if (xmlCost != null)
            {
                xmlCost.SetAttribute("value", cost.ToString());
                XmlElement xmlItemModifier = (XmlElement)xmlCost.SelectSingleNode("itemModifier");
                if (xmlItemModifier != null)
                {
                    xmlItemModifier.SetAttribute("current", "-" + cost);
                }
            }
        }
        #endregion
    }
}
