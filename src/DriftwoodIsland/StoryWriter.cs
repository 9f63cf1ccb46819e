/*
 * Builds story pages in code and delivers them through PageQueue, a queue of deferred actions that
 * whoever dequeues it runs in order. StartPage begins a fresh page. The Add methods append blocks
 * or choices to it, while the Create methods only build blocks from XML nodes. EndPage queues
 * onPage for a page with choices, first making sure one choice can be taken, or queues the end of
 * the story when the page has none. StartStory places onStart ahead of anything already queued,
 * and IsEnded becomes true only when the queued end action actually runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using System.Xml;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace DriftwoodIsland
{
    public class StoryWriter
    {
        /// <summary>
        /// The page under construction; the Add methods need StartPage or UsePage to have set it.
        /// </summary>
        private StoryPage page;

        public Base owner;

        public StoryPageEvent onPage = new StoryPageEvent();
        public UnityEvent onStart = new UnityEvent();
        public UnityEvent onEnd = new UnityEvent();
        public UnityEvent onRequestContent = new UnityEvent();

        /// <summary>
        /// Nothing here runs these actions; onPage, onStart and onEnd fire only when a consumer
        /// dequeues and invokes them.
        /// </summary>
        public Queue<Action> PageQueue = new Queue<Action>();
        
        private bool _started;
        private bool _ended;

        /// <summary>
        /// JsonUtility cannot parse a top-level array, so ParseLocalization wraps it in an object.
        /// For example, ["a","b"] becomes {"items":["a","b"]} and yields a list of two.
        /// </summary>
        [Serializable]
        private class LocalizationList
        {
            public List<string> items;
        }

        private static List<string> ParseLocalization(string json)
        {
            return JsonUtility.FromJson<LocalizationList>("{\"items\":" + json + "}").items;
        }

        public bool IsStarted
        {
            get
            {
                return _started;
            }
        }
        public bool IsEnded
        {
            get
            {
                return _ended;
            }
        }

        public void Reset()
        {
            // Clears only the flags; the queue and the page are left unchanged.
            _started = false;
            _ended = false;
        }

        public void StartStory()
        {
            _started = true;
            _ended = false;

            // Drains the queue and puts onStart in front, keeping the order of the rest. For
            // example, [P1, End] becomes [Start, P1, End]. Calling this twice puts two onStart
            // actions at the front.
            var list = new List<Action>();
            while(PageQueue.Count > 0)
            {
                list.Add(PageQueue.Dequeue());
            }

            PageQueue.Enqueue(() =>
            {
                onStart.Invoke();
            });
            foreach (var a in list)
            {
                PageQueue.Enqueue(a);
            }
        }

        public void StartPage(Base owner)
        {
            this.owner = owner;
            page = null;
            // Each page starts with Type Choice; the previous page is replaced without being
            // delivered.
            page = new StoryPage()
            {
                Type = StoryPageType.Choice,
                Owner = owner,
                Choices = new List<StoryChoice>(),
                Blocks = new List<StoryBlock>()
            };
        }

        public void AddDescription(string description)
        {
            // Plain text only: no localization list, and isTextBlock stays false.
            var block = new StoryBlock();
            block.text = description;
            block.hasText = true;
            AddBlock(block);
        }

        public StoryBlock CreateDescription(XmlNode node)
        {
            // A missing, non-numeric or non-positive i18n attribute leaves 0, and the node's inner
            // text is used instead of Localization.
            int i18n = 0;
            if(node.Attributes["i18n"] != null)
            {
                int.TryParse(node.Attributes["i18n"].Value, out i18n);
            }
            var block = new StoryBlock();

            string finalTelling = null;
            if (i18n > 0)
            {
                finalTelling = Localization.Get(i18n);
                List<string> originalList = Localization.GetAll(i18n);
                block.localization = originalList;
            }
            else
            {
                finalTelling = node.InnerText;
                block.localization = null;
            }

            block.text = finalTelling;
            block.hasText = true;

            // The inline localization attribute is used only when no list came from Localization.
            if(block.localization == null && node.Attributes["localization"] != null)
            {
                block.localization = ParseLocalization(node.Attributes["localization"].Value);
            }

            return block;
        }


        public void AddAnimation(string animationId = null)
        {
            var block = new StoryBlock();
            block.id = animationId;
            block.hasAnimation = true;
            AddBlock(block);

        }

        public StoryBlock CreateAnimation(XmlNode node)
        {
            // A missing id attribute becomes an empty string.
            var animationId = node.Attributes["id"]!=null? node.Attributes["id"].Value : string.Empty;
            return new StoryBlock()
            {
                id = animationId,
                hasAnimation = true
            };
        }

        public void AddImage(string imageId, string imageType = "icon")
        {
            var block = new StoryBlock();
            // The type icon sets hasImage and any other type sets hasPerson, so exactly one flag
            // is set even when the id is empty.
            block.hasImage = imageType == "icon";
            block.hasPerson = !block.hasImage;
            block.id = imageId;
            AddBlock(block);
        }

        public StoryBlock CreateImage(XmlNode node)
        {
            var imageType = node.Attributes["type"] != null ? node.Attributes["type"].Value : "icon";
            var imageId = node.Attributes["id"] != null ? node.Attributes["id"].Value : string.Empty;
            var block = new StoryBlock();
            block.hasImage = imageType == "icon";
            block.hasPerson = !block.hasImage;
            block.id = imageId;
            return block;
        }

        public void AddBlock(string description = null, string imageId = null, string imageType = "icon")
        {
            var block = new StoryBlock();
            block.isTextBlock = true;

            block.text = description;
            // Flags follow the values: an empty description leaves hasText false, and an empty
            // image id sets neither image flag.
            block.hasText = !string.IsNullOrEmpty(description);

            block.id = imageId;
            block.hasImage = !string.IsNullOrEmpty(block.id) && imageType == "icon";
            block.hasPerson = !string.IsNullOrEmpty(block.id) && imageType != "icon";
            AddBlock(block);

        }

        public void AddBlock(StoryBlock block)
        {
            page.Blocks.Add(block);
        }

        /// <summary>
        /// Reads only the direct children named description and image and ignores all others; a
        /// later child of the same name overwrites an earlier one.
        /// </summary>
        public StoryBlock CreateBlock(XmlNode node)
        {
            string imageId = null;
            string imageType = "icon";
            var block = new StoryBlock();
            block.isTextBlock = true;

            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "description":
                        int i18n = 0;
                        if (n.Attributes["i18n"] != null)
                        {
                            int.TryParse(n.Attributes["i18n"].Value, out i18n);
                        }
                        string finalTelling = null;

                        if (i18n > 0)
                        {
                            finalTelling = Localization.Get(i18n);
                            List<string> originalList = Localization.GetAll(i18n);
                            block.localization = originalList;
                        }
                        else
                        {
                            finalTelling = n.InnerText;
                            block.localization = null;
                        }

                        block.hasText = !string.IsNullOrEmpty(finalTelling);
                        block.text = finalTelling;

                        // This fallback reads the localization attribute of the block element
                        // itself, not of the description child.
                        if (block.localization == null && node.Attributes["localization"] != null)
                        {
                            block.localization = ParseLocalization(node.Attributes["localization"].Value);
                        }

                        break;
                    case "image":
                        imageType = n.Attributes["type"] != null ? n.Attributes["type"].Value : "icon";
                        // A missing id gives an empty string, which sets neither hasImage nor
                        // hasPerson; a missing type counts as icon.
                        imageId = n.Attributes["id"] != null ? n.Attributes["id"].Value : string.Empty;
                        block.id = imageId;
                        block.hasImage = !string.IsNullOrEmpty(block.id) && imageType == "icon";
                        block.hasPerson = !string.IsNullOrEmpty(block.id) && imageType != "icon";
                        break;
                    default:
                        break;
                }
            }

            return block;
        }

        public void AddChoice(StoryChoice choice)
        {
            page.Choices.Add(choice);
        }

        public void CreateAddon(StoryPageType pageType)
        {
            // Flags are ORed onto the existing type, so a page keeps Choice and gathers every
            // addon.
            page.Type |= pageType;
        }

        public void CreateAddon(XmlNode node)
        {
            // Enum.Parse throws on a name that is not a StoryPageType member, and a
            // comma-separated list of names combines flags.
            StoryPageType pageType = (StoryPageType)Enum.Parse(typeof(StoryPageType), node.Attributes["type"].Value);

            CreateAddon(pageType);
        }

        public StoryPage CreatePage()
        {
            // Returns the live page, not a copy.
            return page;
        }

        public void UsePage(StoryPage page)
        {
            // Later Add calls go to this page instead of the one from StartPage.
            this.page = page;
        }

        public void EndPage(StoryPage page = null)
        {
            if (page == null)
            {
                // With no argument, the page under construction is the one that ends.
                page = CreatePage();
            }

            if (page.Choices.Count > 0)
            {
                // check costGain of choices and make sure we can pay for one if they all can't be paid.
                var allCosts = true;
                // The search stops at the first choice without the Cost flag or with a costGain
                // the shop can pay; a Cost choice that has no costGain entry does not stop it.
                foreach(var c in page.Choices)
                {
                    if(!c.HasFlag(ChoiceType.Cost))
                    {
                        // a free choice ;)
                        allCosts = false;
                        break;
                    }
                    object costGain;
                    var d = c.content as Dictionary<string, object>;
                    if (d.TryGetValue("costGain", out costGain))
                    {
                        var cost = costGain as CostGain;
                        if (ShopManager.instance.CanPay(cost))
                        {
                            // we can afford it.
                            allCosts = false;
                            break;
                        }
                    }
                }

                if(allCosts)
                {
                    // just force one
                    var index = Random.Range(0, page.Choices.Count);
                    var c = page.Choices[index];
                    c.type |= ChoiceType.Cost;
                    object costGain;
                    var d = c.content as Dictionary<string, object>;
                    if (d.TryGetValue("costGain", out costGain))
                    {
                        var cost = costGain as CostGain;
                        ShopManager.instance.RemoveCost(cost);
                    }
                    page.Choices[index] = c;
                }

                // queue it in case we are adding another page..  stupid interuptables.
                PageQueue.Enqueue(()=> {
                    onPage.Invoke(page);
                }); 
            }
            else
            {
                // A page without choices is never delivered through onPage; its blocks are dropped
                // and the story end is queued instead.
                EndStory();
            }
        }

        public void EndStory()
        {
            // The flags change only when this action runs, so IsEnded stays false until the queue
            // reaches it.
            PageQueue.Enqueue(() => {
                onEnd.Invoke();
                _started = false;
                _ended = true;
            });
        }
    }

}
