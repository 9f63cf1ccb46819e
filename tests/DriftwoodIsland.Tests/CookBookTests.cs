/*
 * Loads the shipped xml files from the resources folder through the game's Factory into a
 * CookBook, round-trips it through SaveLoad bytes, then builds a new game from it and checks what
 * both hold. CreateCookBook has to run before CreateGameData, because the game is made from the
 * CookBook that CreateCookBook leaves on Collection. Both helpers write static state on
 * Collection, so the class is placed in one xUnit collection, which keeps these tests from running
 * in parallel. The second test changes amounts and assigns a person to work, saves, loads the save
 * back, and checks that values and links point at the loaded objects.
 */
using System;
using System.IO;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The shipped cookbook (src/Resources) made into a CookBook and a new game by the game's own Factory,
    /// and a game saved and loaded again through SaveLoad.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class CookBookTests
    {
        // The cookbook as the included source data holds it: made from the xml, written and read back.
        private static string CreateCookBook()
        {
            string folder = UnityEngine.StandIn.Engine.ResourcesFolder;
            string dataXml = File.ReadAllText(Path.Combine(folder, "driftwoodisland.xml"));
            // Each call gets a new folder name from a fresh Guid ("N" gives 32 hex digits with no
            // hyphens), so a call never starts from a path that an earlier call has written to.
            string save = Path.Combine(Path.GetTempPath(), "driftwood-cookbook-" + Guid.NewGuid().ToString("N"));
            // SaveLoad is initialised before anything below turns objects into bytes or reads them
            // back.
            Collection.SaveLoad.Init(new SaveLoadConfig { Prefix = "test", Folder = "autosave", KeepMax = 5, DefaultPath = save });

            Collection.Factory.CreateCookBook(dataXml, File.ReadAllText(Path.Combine(folder, "map.xml")), File.ReadAllText(Path.Combine(folder, "camp.xml")));

            // The CookBook is written out and then replaced by the copy read back from those
            // bytes, so the rest of each test runs against the deserialized CookBook.
            byte[] bytes = Collection.SaveLoad.ToByteArray(Collection.CookBook);
            byte[] version = Collection.SaveLoad.ToByteArray(Collection.Factory.GetVersion(dataXml));
            Assert.NotNull(bytes);
            Assert.NotNull(version);
            Collection.CookBook = Collection.SaveLoad.DeserializeCookBook(bytes);
            Assert.True(Collection.SaveLoad.IsCookBookValid(Collection.CookBook));
            // The version read from the shipped xml is pinned to 1.
            Assert.Equal(1, Collection.SaveLoad.DeserializeCookBookVersion(version).Version);
            return save;
        }

        private static void CreateGameData()
        {
            // the start's gains queue their animations
            if (AnimationSequence.Instance == null)
                new GameObject("AnimationSequence").AddComponent<AnimationSequence>();

            Collection.Factory.CreateGameData();
            Assert.True(Collection.SaveLoad.IsGameDataValid(Collection.GameData));
        }

        [Fact]
        public void TheShippedCookbookMakesTheContentAndANewGame()
        {
            CreateCookBook();
            CookBook cookBook = Collection.CookBook;

            // every entry of the xml, made into its kind
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(File.ReadAllText(Path.Combine(UnityEngine.StandIn.Engine.ResourcesFolder, "driftwoodisland.xml")));
            var kinds = new (string tag, Type type)[] { ("person", typeof(Person)), ("mech", typeof(Mech)), ("resource", typeof(Resource)),
                ("part", typeof(Part)), ("key", typeof(Key)), ("tool", typeof(Tool)), ("hat", typeof(Hat)), ("buff", typeof(Buff)),
                ("explore", typeof(Explore)), ("forage", typeof(Forage)), ("build", typeof(Build)), ("labor", typeof(Labor)) };
            // Every element with a given tag must resolve by its id to an object of that kind.
            // IsAssignableFrom also accepts subclasses, so explore_pirates, a PirateExplore, still
            // passes as an Explore.
            foreach (var (tag, type) in kinds)
                foreach (System.Xml.XmlElement entry in xml.SelectNodes("/content/" + tag))
                    Assert.IsAssignableFrom(type, cookBook.Objects[entry.GetAttribute("id")]);
            Assert.Equal(xml.SelectNodes("/content/shopItem").Count, cookBook.ShopItems.Count);
            Assert.Equal(xml.SelectNodes("/content/want").Count, cookBook.Wants.Count);
            Assert.Contains("explore_beach", cookBook.Triggers.Keys);
            Assert.IsType<PirateExplore>(cookBook.Objects["explore_pirates"]);
            Assert.IsType<Rehab>(cookBook.Objects["person_adam_rehab"]);
            Assert.IsType<Mech>(cookBook.Objects["mech_2"]);

            var beach = (Explore)cookBook.Objects["explore_beach"];
            // Assert.Same checks that references inside entries resolve to the CookBook's single
            // instance, not to copies of it.
            Assert.Same(cookBook.Objects["part_rope"], beach.Search.Parts[0].Item);
            // The beach's Amount must be the same object as its Discover.Amount, so the two share
            // one value.
            Assert.Same(beach.Discover.Amount, beach.Amount);
            var hut = (Build)cookBook.Objects["build_shelter_2"];
            Assert.Equal("house", hut.Tier.Id);
            Assert.Equal(BuildCategory.Shelter, hut.Tier.Category);
            Assert.Same(cookBook.Objects["resource_stone"], hut.Cost[1].Item);
            var lumber = (Labor)cookBook.Objects["labor_lumber"];
            Assert.Equal(LaborType.Normal, lumber.Type);
            Assert.Same(cookBook.Objects["resource_wood"], lumber.ItemModifier.Item);
            Assert.Equal(LaborType.Bird, ((Labor)cookBook.Objects["bird_cage"]).Type);
            // 23 is the count of fixed slots that map.xml yields; the first one belongs to the
            // beach.
            Assert.Equal(23, cookBook.Map.FixedSlots.Count);
            Assert.Same(beach, cookBook.Map.FixedSlots[0].Owner);
            Assert.Equal(2, cookBook.Camp.Tiers["house"].Count);

            // Recipes hold their xml as text, which is parsed here to count the intro's choices.
            var story = Collection.Factory.CreateXmlDocument(cookBook.Recipes["story_intro"].Content);
            Assert.Equal(2, story.SelectNodes("/story/choice").Count);

            CreateGameData();

            // Only unlocked people are kept, and their ids are sorted so the comparison does not
            // depend on group order.
            var people = Collection.GetGroup<Person>("person").Where(x => !x.IsLocked()).Select(x => x.Id).OrderBy(x => x).ToList();
            Assert.Equal(new[] { "person_adam", "person_eve", "person_robert" }, people);
            Assert.Equal(20f, Collection.GetObject<Person>("person_adam").Energy.Current);
            Assert.Equal(20f, Collection.GetObject<Resource>("resource_wood").Amount.Current);
            Assert.Equal(50f, Collection.GetObject<Resource>("resource_gem").Amount.Current);
            Assert.False(Collection.GetObject<Explore>("explore_beach").IsLocked());
            Assert.True(Collection.GetObject<Explore>("explore_bay").IsLocked());
            Assert.False(Collection.GetObject<Forage>("forage_driftwood").IsLocked());
            Assert.False(Collection.GetObject<Build>("build_shelter_1").IsLocked());
            Assert.False(Collection.GetObject<Labor>("labor_lumber").IsLocked());
            // The running game holds its own objects, separate from the CookBook's.
            Assert.NotSame(cookBook.Objects["person_adam"], Collection.GetObject<Person>("person_adam"));
        }

        [Fact]
        public void AGameSavedAndLoadedKeepsItsPeopleAmountsAndWork()
        {
            CreateCookBook();
            CreateGameData();

            // what saving asks of the running game
            if (LaborManager.Instance == null)
                new GameObject("LaborManager").AddComponent<LaborManager>();
            if (AchievementManager.instance == null)
                AchievementManager.instance = new GameObject("AchievementManager").AddComponent<AchievementManager>();

            // These values are set through RawCurrent and then checked through Current after the
            // load.
            Collection.GetObject<Resource>("resource_wood").Amount.RawCurrent = 33f;
            var adam = Collection.GetObject<Person>("person_adam");
            adam.Energy.RawCurrent = 12f;
            var driftwood = Collection.GetObject<Forage>("forage_driftwood");
            // This assignment links the person and the forage, and the links must survive the save
            // (see the Same checks at the end).
            Work.Add(driftwood, adam);

            byte[] bytes = Collection.SaveLoad.GameDataToByteArray(Collection.GameData);
            Assert.NotNull(bytes);
            Collection.SaveLoad.SaveGame(bytes);
            Assert.True(Collection.SaveLoad.HasSaveGames);

            // The loaded data goes through Factory.AfterDeserialize before it becomes
            // Collection.GameData, so the lookups below read from the loaded game.
            GameData loaded = Collection.SaveLoad.LoadGame();
            Assert.NotNull(loaded);
            Collection.Factory.AfterDeserialize(loaded);
            Collection.GameData = loaded;

            var adam2 = Collection.GetObject<Person>("person_adam");
            var driftwood2 = Collection.GetObject<Forage>("forage_driftwood");
            // NotSame shows the objects come from the load and are not the instances from before
            // saving.
            Assert.NotSame(adam, adam2);
            Assert.Equal("person_adam", adam2.Id);
            // The title is compared with the localized string for that key.
            Assert.Equal(Localization.Get(31031), adam2.DescriptionInfo.Title);
            Assert.Equal(12f, adam2.Energy.Current);
            Assert.Equal(33f, Collection.GetObject<Resource>("resource_wood").Amount.Current);
            Assert.Equal(3, Collection.GetGroup<Person>("person").Count(x => !x.IsLocked()));
            Assert.Same(adam2, Collection.GetGroup<Person>("person").First(x => x.Id == "person_adam"));
            // The person and the forage must share one Assignment, and that Assignment must be the
            // only one in the loaded game.
            Assert.Same(driftwood2, adam2.Assignment.Location);
            Assert.Same(adam2.Assignment, driftwood2.Assignment);
            Assert.Same(adam2.Assignment, loaded.Assignments.Single());
            // The second shelter's tier sits at level 2.
            Assert.Equal(2, Collection.GetObject<Build>("build_shelter_2").Tier.Level);
        }
    }
}
