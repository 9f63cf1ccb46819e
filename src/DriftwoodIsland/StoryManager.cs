/*
 * A singleton Unity view that runs stories as StoryBook objects. Awake stores the instance and
 * registers two interrupt predicates. OnEnable starts UpdateSeconds, which loops once per frame
 * after waiting for the game to be ready and not saving. Each pass it turns new stories from
 * Collection into books, walks the books in insertion order so that at most one book consumes
 * content, and then removes ended books and schedules an autosave. The static CreateStory
 * overloads either register Story data with Collection, where a later pass picks it up, or add a
 * writer-driven book directly.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DriftwoodIsland
{
    public class StoryManager : BasicView
    {
        /// <summary>
        /// Set in Awake; every static member below dereferences it, so none may be called before
        /// Awake has run.
        /// </summary>
        public static StoryManager instance;

        /// <summary>
        /// Id of the book most recently given Consume by the update loop; static, so LastStoryId
        /// reads it without the instance.
        /// </summary>
        private static string _lastStoryId;

        /// <summary>
        /// books gives lookup by Id and bookOrder gives processing order; AddBook and RemoveBook
        /// keep the two in step.
        /// </summary>
        private Dictionary<string, StoryBook> books = new Dictionary<string, StoryBook>();
        private List<StoryBook> bookOrder = new List<StoryBook>();
        /// <summary>
        /// Predicates tried in list order; the first one that returns true marks a book as
        /// interrupted.
        /// </summary>
        private List<System.Func<StoryBook, bool>> interuptables = new List<System.Func<StoryBook, bool>>();

        /// <summary>
        /// Holds the running loop so that OnEnable can stop it before starting another, which keeps
        /// a single loop running.
        /// </summary>
        private IEnumerator _update;
        /// <summary>
        /// One wait object, reused on every pass.
        /// </summary>
        private WaitForEndOfFrame _wait = new WaitForEndOfFrame();

        public static string LastStoryId
        {
            get
            {
                return _lastStoryId;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // The hunt check is registered before the default check, and predicates added later
            // run after both.
            interuptables.Add(HuntInteruptable);
            interuptables.Add(DefaultInteruptable);
        }

        public static void AddInteruptable(System.Func<StoryBook, bool> interuptable)
        {
            instance.interuptables.Add(interuptable);
        }

        public static void RemoveInteruptable(System.Func<StoryBook, bool> interuptable)
        {
            instance.interuptables.Remove(interuptable);
        }

        /// <summary>
        /// Returns true only when a hunt state has data, the book has interrupts and a HuntExplore
        /// location, and either the hunt is over or that location is not the current hunt. A
        /// missing HuntManager, missing state data or missing location gives false.
        /// </summary>
        bool HuntInteruptable(StoryBook book)
        {
            if (HuntManager.instance == null)
            {
                return false; 
            }

            if (!book.HasInteruptable)
            {
                return false;
            }

            var state = HuntManager.GetState();
            if(state.Data != null)
            {
                if(book.Location == null)
                {
                    return false;
                }

                if(book.Location is HuntExplore)
                {
                    // these story types are only release on certain hunts.
                    var currentHunt = HuntManager.GetCurrentHunt();
                    // An over hunt interrupts regardless of which hunt is current.
                    if(state.Type == HuntStateType.Over)
                    {
                        return true;
                    }

                    if (book.Location != currentHunt)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Interrupts a book that has interrupts when its location is blacklisted; a book with no
        /// location never matches.
        /// </summary>
        bool DefaultInteruptable(StoryBook book)
        {

            if (!book.HasInteruptable)
            {
                return false;
            }

            if (book.Location != null && book.Location.IsBlacklisted())
            {
                return true;
            }

            return false;
        }

        public static StoryChoiceEvent onChoice = new StoryChoiceEvent();

        /// <summary>
        /// Duplicate Ids are ignored, so the first book added for an Id stays and bookOrder never
        /// holds two entries for one Id.
        /// </summary>
        private void AddBook(StoryBook book)
        {
            if (!books.ContainsKey(book.Id))
            {
                books.Add(book.Id, book);
                bookOrder.Add(book);
            }
        }

        /// <summary>
        /// Destroy runs before the book leaves both collections; an unknown Id does nothing.
        /// </summary>
        private void RemoveBook(StoryBook book)
        {
            if (books.ContainsKey(book.Id))
            {
                book.Destroy();

                books.Remove(book.Id);
                bookOrder.Remove(book);
            }
        }

        /// <summary>
        /// Example pass: books A and B are started, A has content, so A is consumed and the pass
        /// stops, and B waits for a later pass. If A is instead interrupted by a predicate, the
        /// loop continues to B.
        /// </summary>
        IEnumerator UpdateSeconds()
        {
            // WaitUntil re-evaluates CheckWait every frame and only lets the pass run once it
            // returns true.
            var _waitUntilDoneSaving = new WaitUntil(CheckWait);
            while (true)
            {
                yield return _waitUntilDoneSaving;

                var stories = Collection.GetStories();
                foreach (var s in stories)
                {
                    if (!books.ContainsKey(s.Id))
                    {
                        AddBook(new StoryBook(s));
                    }
                }
                // Iterates a snapshot, so books added or removed during Open, Consume or the
                // predicates do not break the enumeration; such changes show up on the next pass.
                var list = bookOrder.ToList();
                foreach (var book in list)
                {
                    if(book == null)
                    {
                        continue;
                    }

                    // Interrupted books are not opened; a book opened here is checked for content
                    // in the same pass.
                    if (!book.IsStarted && !book.IsEnded && !book.IsInterupted)
                    {
                        book.Open();
                    }
                    if (book.IsStarted && !book.IsEnded)
                    {
                        // A book flagged interrupted on an earlier pass is not consumed here, but
                        // it is re-checked below and resumes once no predicate fires.
                        if (book.HasContent && !book.IsInterupted)
                        {
                            _lastStoryId = book.Id;
                            book.Consume();
                            break;
                        }
                        if (book.HasInteruptable)
                        {
                            var isInterupted = false;
                            foreach (var i in interuptables)
                            {
                                if (i.Invoke(book))
                                {
                                    isInterupted = true;
                                    break;
                                }
                            }
                            // The flag is rewritten each time, so it clears when the condition
                            // that caused the interrupt is gone.
                            book.IsInterupted = isInterupted;
                            if (book.IsInterupted)
                            {
                                continue;
                            }
                        }
                        // Both branches stop the pass: a started book that is not skipped as
                        // interrupted blocks all later books, even when it has no content yet.
                        if(!book.HasContent && !book.IsInterupted)
                        {
                            break;
                        }
                        break;
                    }
                }

                // Copies the keys because RemoveBook changes the dictionary while it is being
                // walked.
                var bookIdList = books.Keys.ToList();
                foreach (var bookId in bookIdList)
                {
                    StoryBook book = null;
                    if (books.TryGetValue(bookId, out book))
                    {
                        if (book.IsEnded)
                        {
                            RemoveBook(book);
                            // An autosave is scheduled for each removed book.
                            Game.Instance.ScheduleAutoSave();
                        }
                    }
                }
                yield return _wait;
            }
        }

        bool CheckWait()
        {
            // The loop proceeds only while not saving, the game is ready, data is loaded and no
            // upgrade is running.
            return !Game.IsSaving && Game.IsReady && Collection.IsGameDataLoaded && !Collection.IsUpgrading;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_update != null)
            {
                // Stops any loop already stored so that enabling again never leaves two loops
                // running.
                StopCoroutine(_update);
                _update = null;
            }
            StartCoroutine(_update = UpdateSeconds());
        }

        #region Public


        /// <summary>
        /// Destroys and forgets the book with this Id; an unknown Id does nothing.
        /// </summary>
        public static void DestroyStory(string storyId)
        {
            StoryBook book;
            if (instance.books.TryGetValue(storyId, out book))
            {
                instance.RemoveBook(book);
            }
        }

        /// <summary>
        /// The fields are set before the Id check, so the story object is changed even when it is
        /// then rejected for a null Id. It is attached to its location only when Collection accepts
        /// it, but story_start is sent for every non-null Id. The book itself is created by a later
        /// update pass.
        /// </summary>
        public static void CreateStory(Story story, Location location = null, List<Person> people = null, float progress = 1, bool ignoreInterupt = false)
        {
            story.Progress = progress;
            story.Location = location;
            story.People = people;
            story.IgnoreInterupt = ignoreInterupt;

            if (story.Id == null)
            {
                return;
            }

            if (Collection.AddStory(story.Id, story))
            {
                if (story.Location != null)
                {
                    story.Location.AddStory(story);
                }
            }

            AnalyticsManager.SendEvent("story_start",
                new Dictionary<string, object>(){
                    { "story_id", story.Id }
                });
        }


        /// <summary>
        /// Returns null when a book with this Id already exists. Note that ignoreInterupt is
        /// inverted when passed to the book. The book is not registered with Collection and sends
        /// no analytics.
        /// </summary>
        public static StoryBook CreateStory(string storyId, StoryWriter writer, Location location = null, List<Person> people = null, float progress = 1, bool ignoreInterupt = false)
        {
            if (instance.books.ContainsKey(storyId))
            {
                return null;
            }

            var book = new StoryBook(storyId, writer, location, people, progress, !ignoreInterupt);
            instance.AddBook(book);

            return book;
        }

        public static void CreateStory(System.Xml.XmlDocument document, string id = "", Location location = null, List<Person> people = null, float progress = 1, bool ignoreInterupt = false)
        {
            // Wraps the XML as a recipe in the story group; when the factory returns null, nothing
            // is created.
            var recipe = new Recipe();
            recipe.Content = Collection.Factory.CreateXmlString(document);
            recipe.Group = "story";
            recipe.Id = id;

            var s = Collection.Factory.Create(recipe);
            if (s == null)
            {
                return;
            }

            var story = s as Story;
            CreateStory(story, location, people, progress, ignoreInterupt);
        }

        public static void CreateStory(string storyId, Location location = null, List<Person> people = null, float progress = 1, bool ignoreInterupt = false)
        {
            Recipe recipe = null;
            // An Id missing from the cookbook leaves recipe null, and the call ends quietly when
            // the factory returns null.
            Collection.CookBook.Recipes.TryGetValue(storyId, out recipe);

            var s = Collection.Factory.Create(recipe);
            if (s == null)
            {
                return;
            }

            var story = s as Story;
            CreateStory(story, location, people, progress, ignoreInterupt);
        }



        public static Enemy GetEnemy(Story story)
        {
            // Looks up the enemy from the saved Telling when there is one, and otherwise from the
            // story Content.
            return story.Telling != null ? Enemy.Find(story.Telling) : Enemy.Find(story.Content);
        }

        public static Garden GetGarden(Story story)
        {
            return story.Telling != null ? Garden.Find(story.Telling) : Garden.Find(story.Content);
        }

        #endregion
    }
}
