/*
 * Holds one Story's parsed XML and a cursor node, telling, and reports each step through events so
 * that listeners drive the story. Open parses Content and Telling and indexes id-bearing elements
 * into shortcuts. It then fires onOpen with the cursor on the root element, or fires onEnd when
 * there is no telling. Start and Read move the cursor and fire onRead. Save writes a node back to
 * story.Telling, End sends analytics and clears the cursor, and Close drops all state.
 */
using System.Collections.Generic;
using System.Xml;
using DriftwoodIsland.Data;
using System.Xml.XPath;
using DriftwoodIsland.Logic;
using UnityEngine.Events;
namespace DriftwoodIsland
{
    public class StoryReader
    {
        public Story story;
        public XmlNode content;
        public XmlNode telling;

        /// <summary>
        /// Maps each id attribute value to the first element in document order that carries it;
        /// later duplicates are ignored.
        /// </summary>
        public Dictionary<string, XmlNode> shortcuts;

        public StoryReaderEvent onOpen = new StoryReaderEvent();
        public StoryReaderEvent onClose = new StoryReaderEvent();
        public StoryReaderEvent onStart = new StoryReaderEvent();
        public StoryReaderEvent onRead = new StoryReaderEvent();
        public StoryReaderEvent onEnd = new StoryReaderEvent();
        public StoryInteruptEvent onInterupt = new StoryInteruptEvent();


        public bool IsReading
        {
            get
            {
                // True only while a story is open and the cursor is set; End and Close both clear
                // the cursor.
                if(Current == null)
                {
                    return false;
                }
                return telling != null;
            }
        }

        public void Open(Story story)
        {
            this.story = story;
            content = Collection.Factory.CreateXmlDocument(story.Content);
            telling = Collection.Factory.CreateXmlDocument(story.Telling);
            // With no content and no generated text the story cannot run, so it ends at once, is
            // detached from its location, and shortcuts stay unset.
            if (content == null && string.IsNullOrEmpty(story.Generated))
            {
                End();

                if (story.Location != null)
                {
                    story.Location.RemoveStory(story);
                }
                return;
            }
            else
            {
                // For a generated story without Content, content is built from Telling so that
                // shortcuts can still be found.
                if(content == null && telling != null && !string.IsNullOrEmpty(story.Generated))
                {
                    content = Collection.Factory.CreateXmlDocument(story.Telling);
                }
            }

            shortcuts = new Dictionary<string, XmlNode>();
            var document = this.content as XmlDocument;
            if (document != null)
            {
                var nav = (document as XmlNode).CreateNavigator();
                // Selects story, fight or garden elements with an id attribute at any depth.
                XPathNodeIterator iter = nav.Select("//*[self::story|self::fight|self::garden][@id]");
                foreach (IHasXmlNode node in iter)
                {
                    XmlNode n = node.GetNode();
                    string id = n.SelectSingleNode("@id").Value;
                    if (!shortcuts.ContainsKey(id))
                        shortcuts.Add(id, n);
                }
            }

            if(telling != null)
            {
                // Moves the cursor from the document to its root element, which is where Start
                // begins reading.
                telling = telling.FirstChild;
                onOpen.Invoke(this);
            }
            else
            {
                // This onEnd skips the analytics sent by End.
                onEnd.Invoke(this);
            }
        }

        public void Close()
        {
            // State is cleared only when a story is open, but onClose fires on every call.
            if(story != null)
            {
                content = null;
                telling = null;
                shortcuts = null;
                story = null;
            }
            onClose.Invoke(this);
        }

        public void Start()
        {
            onStart.Invoke(this);
            Read(telling);
        }

        public void Save(XmlNode telling)
        {
            // A null node clears the saved Telling.
            story.Telling = telling != null ? Collection.Factory.CreateXmlString(telling) : null;
        }

        public void Read(XmlNode node)
        {
            telling = node;
            onRead.Invoke(this);
        }

        public void End()
        {
            // Needs story to be set, since it reads story.Id; choice_count and time are always
            // sent as -1.
            AnalyticsManager.SendEvent("story_end",
                new Dictionary<string, object>(){
                    { "story_id", story.Id },
                    { "choice_count", -1 },
                    { "time",-1},
                });

            telling = null;
            onEnd.Invoke(this);
        }

        public Story Current
        {
            get
            {
                return story;
            }
        }
    }
}
