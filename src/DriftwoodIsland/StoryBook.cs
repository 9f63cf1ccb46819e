using System.Collections.Generic;
using System.Xml;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    /// <summary>
    /// One story as StoryManager schedules it. A book made from a Story reads its telling with its own
    /// StoryReader, turns each node it reaches into pages with its StoryWriter (a story node through StoryPart,
    /// a fight through Fight, a garden through Garden) and follows the choices the player makes. A book made
    /// with a writer shows the pages that the writer's owner writes (e.g. a pirate challenge).
    /// The pages wait in the writer's queue: Consume hands the next one to the logbook.
    /// </summary>
    public class StoryBook
    {
        public StoryReader reader;
        public StoryWriter writer;

        private readonly string id;
        private readonly Story story;
        private readonly ChoiceHandler handler;
        private readonly Location location;
        /// <summary>
        /// Inverse of the story's IgnoreInterupt; only interruptable books are checked against
        /// StoryManager's predicates.
        /// </summary>
        private readonly bool interuptable;

        private bool isInterupted;
        private bool isDestroyed;
        private bool isEscaped;

        public StoryBook(Story story)
        {
            this.story = story;
            id = story.Id;
            location = story.Location;
            interuptable = !story.IgnoreInterupt;

            reader = new StoryReader();
            writer = new StoryWriter();
            handler = new ChoiceHandler();

            // Opening starts reading, each node read becomes pages, and the end of the reading
            // ends the writer's story.
            reader.onOpen.AddListener(OnOpen);
            reader.onRead.AddListener(OnRead);
            reader.onEnd.AddListener(OnReaderEnd);
            handler.onChoice.AddListener(OnChoice);

            AddWriterListeners();
        }

        public StoryBook(string storyId, StoryWriter writer, Location location = null, List<Person> people = null, float progress = 1, bool interuptable = true)
        {
            id = storyId;
            this.writer = writer;
            this.location = location;
            // A book made with a writer has no reader or handler; the null checks below depend on
            // that.
            this.interuptable = interuptable;

            // the owner may hand on the writer of an earlier telling: this book starts it afresh
            writer.Reset();

            AddWriterListeners();
        }

        public string Id
        {
            get { return id; }
        }

        public Location Location
        {
            get { return location; }
        }

        public bool HasInteruptable
        {
            get { return interuptable; }
        }

        public bool IsInterupted
        {
            get { return isInterupted; }
            set
            {
                // Only a change notifies, so StoryManager can set this on every pass without
                // repeating the events.
                if (isInterupted == value)
                    return;

                isInterupted = value;

                if (reader != null)
                    reader.onInterupt.Invoke(value);

                // Only interrupting is passed to the fight view, not resuming.
                if (value && FightView.instance != null)
                    FightView.instance.Interupt(this);
            }
        }

        public bool IsStarted
        {
            get { return writer != null && writer.IsStarted; }
        }

        public bool IsEnded
        {
            // A destroyed book, or one without a writer, counts as ended, so StoryManager removes
            // it.
            get { return isDestroyed || writer == null || writer.IsEnded; }
        }

        /// <summary>A page (or the start or end of the story) waits to be shown.</summary>
        public bool HasContent
        {
            get { return writer != null && writer.PageQueue.Count > 0; }
        }

        /// <summary>Starts the story: its telling is read, or the writer's owner is asked for content.</summary>
        public void Open()
        {
            if (isDestroyed)
                return;

            if (story != null)
            {
                // The start is queued before reading, so it comes before the pages of the first
                // node.
                writer.StartStory();
                reader.Open(story);
                return;
            }

            // Guarded so the start is never queued twice for a writer handed on already started.
            if (!writer.IsStarted)
                writer.StartStory();

            // only the start is queued: the owner of the writer has to write the pages
            if (writer.PageQueue.Count <= 1)
                writer.onRequestContent.Invoke();
        }

        /// <summary>Hands the next waiting page (or the story's start or end) on.</summary>
        public void Consume()
        {
            if (HasContent)
                writer.PageQueue.Dequeue().Invoke();
        }

        public void Destroy()
        {
            // Set first so a later Open does nothing.
            isDestroyed = true;

            if (writer != null)
            {
                writer.onStart.RemoveListener(OnStart);
                writer.onPage.RemoveListener(OnPage);
                writer.onEnd.RemoveListener(OnEnd);
            }

            if (reader != null)
            {
                reader.onOpen.RemoveListener(OnOpen);
                reader.onRead.RemoveListener(OnRead);
                reader.onEnd.RemoveListener(OnReaderEnd);
            }

            if (handler != null)
                handler.onChoice.RemoveListener(OnChoice);
        }

        private void AddWriterListeners()
        {
            writer.onStart.AddListener(OnStart);
            writer.onPage.AddListener(OnPage);
            writer.onEnd.AddListener(OnEnd);
        }

        #region Reading

        private void OnOpen(StoryReader storyReader)
        {
            storyReader.Start();
        }

        /// <summary>The reader reached a node: it becomes the next page(s), and the story remembers where it is.</summary>
        private void OnRead(StoryReader storyReader)
        {
            XmlNode node = storyReader.telling;
            if (node == null || storyReader.story == null)
                return;

            // The position is saved before the node is interpreted, so a reload resumes at this
            // node.
            storyReader.Save(node);

            // The node name picks the interpreter; any other name is read as a story part.
            switch (node.Name)
            {
                case "fight":
                    Fight.Interpret(storyReader, writer, handler);
                    break;
                case "garden":
                    Garden.Interpret(storyReader, writer, handler);
                    break;
                default:
                    StoryPart.Interpret(storyReader, writer, handler);
                    break;
            }
        }

        private void OnReaderEnd(StoryReader storyReader)
        {
            writer.EndStory();
        }

        /// <summary>
        /// A choice was made: its gain is given, then the story ends, jumps to a shortcut or reads the next node.
        /// </summary>
        private void OnChoice(StoryChoice choice)
        {
            // the logbook writes the answer in, also for a choice re-selected after its confirmation
            if (LogbookView.instance != null)
                LogbookView.instance.RemoveChoices(choice);

            // Static event: it fires for the choices of every book.
            StoryManager.onChoice.Invoke(choice);

            Dictionary<string, object> data = choice.content as Dictionary<string, object>;
            XmlNode node = null;
            object value;

            if (data != null && data.TryGetValue(ChoiceHandler.CONTENT, out value))
                node = value as XmlNode;

            if (node != null)
            {
                XmlNode gain = node.SelectSingleNode("./gain");
                if (gain != null)
                    Gain.Parse(gain.OuterXml, story.Location);
            }

            // A choice without data has nowhere to go, so the story ends.
            if (choice.HasFlag(ChoiceType.End) || data == null)
            {
                reader.End();
                return;
            }

            // an escape ends the telling for now: the story waits at its location, where it was left
            if (choice.HasFlag(ChoiceType.Escape))
            {
                isEscaped = true;
                reader.End();
                return;
            }

            // A shortcut wins over a next node. An unknown shortcut id falls through to the next
            // node.
            if (data.TryGetValue(ChoiceHandler.SHORTCUT, out value) && reader.shortcuts != null)
            {
                XmlNode shortcut;
                if (reader.shortcuts.TryGetValue(value as string, out shortcut))
                {
                    reader.Read(shortcut);
                    return;
                }
            }

            if (data.TryGetValue(ChoiceHandler.NEXT, out value) && value is XmlNode)
            {
                reader.Read(value as XmlNode);
                return;
            }

            // Neither a shortcut nor a next node: the story ends.
            reader.End();
        }

        #endregion

        #region Showing

        private void OnStart()
        {
            if (LogbookView.instance != null)
                LogbookView.instance.AddLogStart();
        }

        private void OnPage(StoryPage page)
        {
            if (LogbookView.instance == null)
                return;

            // the owner of a writer handles its choices: a new page (or the end) means the last one was answered
            if (story == null)
                LogbookView.instance.RemoveChoices();

            LogbookView.instance.AddPage(page);
            LogbookView.instance.Show();
        }

        private void OnEnd()
        {
            if (LogbookView.instance != null)
            {
                if (story == null)
                    LogbookView.instance.RemoveChoices();
                LogbookView.instance.ForceUpdateLog();
            }

            // A book made with a writer keeps nothing in the collection.
            if (story == null)
                return;

            // Removed from the collection even when escaped; only the location keeps an escaped
            // story.
            Collection.RemoveStory(story.Id);

            if (story.Location != null && !isEscaped)
                story.Location.RemoveStory(story);
        }

        #endregion
    }
}
