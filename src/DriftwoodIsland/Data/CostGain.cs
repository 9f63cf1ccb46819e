/*
 * Parses a cost/gain XML fragment into flat string fields and a table of cost modifiers. Each
 * constructor resets state with Init, stores the content and origin, then runs Prepare. Prepare
 * scans the direct children of the content for cost and gain elements, copies their attributes,
 * and builds item, energy and skill modifiers from the cost element's children. Derived classes
 * may change the content between Init and Prepare, because Prepare reads whatever content holds
 * when it runs. Clear returns the object to the empty state Init produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace DriftwoodIsland.Data
{
    [System.Serializable]
    public class CostGain
    {

        #region Variable Decleration

        public Base origin;                     //Object where these costs and gains are validated.

        /// <summary>
        /// Root whose direct children Prepare scans; when it is null, Prepare does nothing and
        /// every field keeps its Init value.
        /// </summary>
        protected System.Xml.XmlNode content;

        // Sub-Node cost/gain
        public System.Xml.XmlNode costNode;
        /// <summary>
        /// Set by Prepare to the last gain child of content; HasGain tests it for null.
        /// </summary>
        public System.Xml.XmlNode gainNode;

        // Iap
        public string sku;

        // Cost/Gain Attributes
        public string costValue;
        /// <summary>
        /// Raw attribute strings copied by Prepare; a missing attribute leaves the field null
        /// rather than empty.
        /// </summary>
        public string costId;
        public string gainValue;
        public string gainId;

        public bool canPay;
        public bool canBuy;

        public int lastUpdate = -1;


        /// <summary>
        /// Keyed by the cost child element each modifier was built from, so Add throws if Prepare
        /// runs twice over the same nodes without Init clearing the table first.
        /// </summary>
        public Dictionary<System.Xml.XmlNode, Modifier> modifierDictionary = new Dictionary<XmlNode, Modifier>();

        #endregion

        #region Constructor

        public CostGain()
        {
        }

        /// <summary>
        /// The string is parsed through the factory and the result becomes content; Init must come
        /// first so the modifier table starts empty.
        /// </summary>
        public CostGain(string content, Base origin = null)
        {
            this.Init();
            this.content = Collection.Factory.CreateXmlDocument(content);
            this.origin = origin;
            this.Prepare();
        }
        
        public CostGain(System.Xml.XmlNode content, Base origin = null)
        {
            this.Init();
            this.content = content;
            this.origin = origin;
            this.Prepare();
        }

        #endregion

        #region Property Definition

        public virtual bool HasSKU
        {
            get
            {
                // Only the cost element's sku attribute sets this, so a sku child element does not
                // count.
                return !String.IsNullOrEmpty(sku);
            }
        }

        public virtual bool HasCost
        {
            get
            {
                return (this.costNode != null);
            }
        }

        public virtual bool HasGain
        {
            get
            {
                return (this.gainNode != null);
            }
        }

        public List<Modifier> Modifiers
        {
            get
            {
                // Builds a new list from the dictionary values on each call, so changes to the
                // returned list do not touch modifierDictionary.
                return this.modifierDictionary.Values.ToList();
            }
        }

        #endregion

        #region Virtual Function
        /// <summary>
        /// Resets every parsed field and empties the modifier table; content is also set to null,
        /// so constructors must assign content after calling this.
        /// </summary>
        protected virtual void Init()
        {
            content = null;
            gainNode = null;
            costNode = null;
            sku = null;

            costValue = null;
            costId = null;
            gainValue = null;
            gainId = null;

            canBuy = false;
            canPay = false;

            this.modifierDictionary.Clear();
        }

        public virtual void Clear()
        {
            this.Init();
        }

        //Create ItemModifier, EnergyModifier, SkillModifier from content(.xml)
        protected virtual void Prepare()
        {
            if (content == null)
            {
                return;
            }

            // Load Cost/Gain Node Info
            for (int i = 0; i < content.ChildNodes.Count; i++)
            {
                // With several cost or gain children, each later one replaces the node and any
                // attributes it carries, while attributes it lacks keep the earlier values.
                switch (content.ChildNodes[i].Name)
                {
                    case "cost":
                        {
                            this.costNode = content.ChildNodes[i];
                            if (this.costNode.Attributes["sku"] != null)
                            {
                                this.sku = this.costNode.Attributes["sku"].Value;
                            }
                            if (this.costNode.Attributes["id"] != null)
                            {
                                this.costId = this.costNode.Attributes["id"].Value;
                            }
                            if (this.costNode.Attributes["value"] != null)
                            {
                                this.costValue = this.costNode.Attributes["value"].Value;
                            }
                        }
                        break;
                    case "gain":
                        {
                            this.gainNode = content.ChildNodes[i];
                            if (this.gainNode.Attributes["id"] != null)
                            {
                                this.gainId = this.gainNode.Attributes["id"].Value;
                            }
                            if (this.gainNode.Attributes["value"] != null)
                            {
                                this.gainValue = this.gainNode.Attributes["value"].Value;
                            }
                        }
                        break;
                }
            }
            

            // Set Modifiers - ONLY CostModifiers
            if (this.HasCost)
            {
                // Only the cost element's children become modifiers; gain children are never
                // turned into modifiers here, and child names not listed below are ignored.
                for (int i = 0; i < costNode.ChildNodes.Count; i++)
                {
                    switch (this.costNode.ChildNodes[i].Name)
                    {
                        case "sku":
                            break;

                        case "itemModifier":
                            {
                                // The child element goes through the factory's string and reader
                                // helpers; a null result or one with no Item is dropped with
                                // continue, so that child stays out of the table.
                                ItemModifier im =
                                    Collection.Factory.CreateItemModifier(Collection.Factory.CreateXMLReader(Collection.Factory.CreateXmlString(costNode.ChildNodes[i])), null);
                                if (im == null || im.Item == null)
                                    continue;

                                im = RoundPrice(im);

                                if (im != null)
                                    this.modifierDictionary.Add(this.costNode.ChildNodes[i], im);
                            }
                            break;

                        case "energyModifier":
                            {
                                // Energy and skill modifiers are kept whenever the factory returns
                                // non-null, with no Item check.
                                EnergyModifier em = Collection.Factory.CreateEnergyModifier(Collection.Factory.CreateXMLReader(Collection.Factory.CreateXmlString(costNode.ChildNodes[i])));
                                if (em != null)
                                    modifierDictionary.Add(this.costNode.ChildNodes[i], em);
                            }
                            break;

                        case "skillModifier":
                            {
                                SkillModifier sm = Collection.Factory.CreateSkillModifier(Collection.Factory.CreateXMLReader(Collection.Factory.CreateXmlString(costNode.ChildNodes[i])));
                                if (sm != null)
                                    modifierDictionary.Add(this.costNode.ChildNodes[i], sm);
                            }
                            break;
                    }
                }
            }
        }


        private ItemModifier RoundPrice(ItemModifier modifier){
          
          float absolute = Mathf.Abs(modifier.Current);
          
          int length = (absolute).ToString().Count();
          
          length = Mathf.Clamp(length,1, length -1);
          
          return modifier;
          
        }

        #endregion



    }
}
