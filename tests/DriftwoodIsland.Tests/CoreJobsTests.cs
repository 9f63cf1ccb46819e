using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The core jobs, played through the player from a new game: saving and continuing, sending people to work,
    /// foraging, building and labor.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class CoreJobsTests
    {
        // The data folder that the bodies of one test share (each body is a start of the game of its own).
        private const string FolderVariable = "DRIFTWOOD_CORE_TEST_FOLDER";

        /// <summary>
        /// Each body runs as a start of the game of its own, so the shared folder travels in an
        /// environment variable; bodies that read it must be run through RunInFolder.
        /// </summary>
        private static string Folder => Environment.GetEnvironmentVariable(FolderVariable);

        private static void RunInFolder(params string[] bodies)
        {
            // A new folder for every run of a test, so no save left by another run is loaded. It
            // is set before any body starts, so every body of the run reads the same folder.
            Environment.SetEnvironmentVariable(FolderVariable, Path.Combine(Path.GetTempPath(), "driftwood-core-" + Guid.NewGuid().ToString("N")));
            // The bodies run in the order given: each later body loads what the earlier ones left
            // in the folder.
            foreach (string body in bodies) NewProcess.Run<CoreJobsTests>(body);
        }

        /// <summary>
        /// Current is the clamped amount (see DataItemsTests), not the raw one.
        /// </summary>
        private static float Amount(string id) => Collection.GetObject<Item>(id).Amount.Current;

        private static T Get<T>(string id) where T : Base => Collection.GetObject<T>(id);

        // Throws a person's card at the dial that shows the location.
        internal static void Send(Player player, string person, string location)
        {
            // The reply must start with "dragged", so a missed drop fails here and not at some
            // later assertion.
            Assert.StartsWith("dragged", player.Execute("drag <" + person + "> <" + location + ">"));
            // Half a second lets the drop land before the next card is thrown.
            player.Execute("tick 0.5");
        }

        // Throws the card on top until no card is left.
        internal static void SendAll(Player player, string location)
        {
            // Three throws for the three people of a new game (robert, eve and adam). Each throw
            // takes the card on top, so no id is named.
            for (int i = 0; i < 3; i++) Send(player, Game.PeopleView.CurrentModel.Id, location);
            // The work starts only once every card is thrown; these 1.5 seconds let it start
            // (SendPeopleBody sees READY before the last card).
            player.Execute("tick 1.5");
        }

        internal static void Skip(Player player, double seconds)
        {
            // Moving the Hourglass offset lets minutes or hours of game time pass in a few ticks.
            // The 3-second tick lets the game see the new time and end the work.
            Hourglass.AddOffset(TimeSpan.FromSeconds(seconds));
            player.Execute("tick 3");
        }

        // Accepts the price that the confirmation shows.
        internal static void Confirm(Player player, string price)
        {
            // Waits for the confirmation to open before its price is read.
            player.Execute("tick 0.5");
            // The price is matched between > and <, so "1" can't match inside "10".
            Assert.Contains(">" + price + "<", player.Execute("show /ConfirmationView"));
            player.Execute("call /ConfirmationView ConfirmationView.OnClickOk");
        }

        // Taps the logbook's choice whose button shows the text.
        internal static void Choose(Player player, string text)
        {
            // The button's name is taken from the line just before the text field that holds the
            // text, so a choice is found by its words and not its place. Regex.Escape keeps the
            // localized text literal.
            Match m = Regex.Match(player.Execute("show /LogbookView"), @"(LogbookChoiceButton\d+) \[Button, LogbookButton\]\s*\n\s*textField[^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no choice " + text);
            player.Execute("call " + m.Groups[1].Value + " LogbookButton.OnButtonClick");
            // Three seconds let the logbook go on to the next page before the next choice is
            // looked for.
            player.Execute("tick 3");
        }

        /// <summary>
        /// Three starts on one folder. The first autosaves and ends, the second continues that
        /// save, and the third continues what the second saved at quit.
        /// </summary>
        [Fact]
        public void SaveAutosaveAndContinue() => RunInFolder(nameof(AutosaveBody), nameof(ContinueBody), nameof(ContinuedLogbookBody));

        public static void AutosaveBody()
        {
            Player player = GameStart.NewGame(Folder);
            SendAll(player, "build_shelter_1");
            // sending the people schedules an autosave (Game.SaveAsync)
            player.Execute("tick 1");
            // Autosaves go to DriftwoodIsland/autosave inside the data folder as files named
            // sg_*.pb.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Folder, "DriftwoodIsland", "autosave"), "sg_*.pb"));
            // the game ends here without quitting
        }

        public static void ContinueBody()
        {
            Player player = GameStart.NewGame(Folder);
            // The same call as in AutosaveBody, but on a folder that holds a save, so the game
            // loads it instead of starting anew.
            Assert.Contains("load game", GameStart.Log);
            Build shelter = Get<Build>("build_shelter_1");
            Assert.Equal(AssignmentState.WORK, shelter.Assignment.State);
            Assert.Same(shelter, Get<Person>("person_eve").Assignment.Location);
            // The shelter's cost was kept: the new game's 20 wood less the shelter's 10.
            Assert.Equal(10f, Amount("resource_wood"));
            Skip(player, 31);
            // 6 = the build skills 2 + 1 + 3, the same as in BuildBody.
            Assert.Equal(6f, shelter.Amount.Current);

            // the driftwood's story in the logbook, played to its end
            player.Execute("click <forage_driftwood>");
            SendAll(player, "forage_driftwood");
            Skip(player, 11);
            // The extra ticks let the driftwood's story open in the logbook after the work ends.
            player.Execute("tick 3");
            Choose(player, Localization.Get(30026));
            Choose(player, Localization.Get(30028));
            // The 10 wood left after the shelter, plus 12 from three foragers at four each, plus
            // what the story's choices give.
            Assert.Equal(27f, Amount("resource_wood"));
            // closing the logbook saves it
            player.Execute("call LogbookViewItemClose001 LogbookViewItemClose.OnClick");
            player.Execute("tick 2");
            // The logbook is saved to LogbookJSON.save at the root of the data folder, apart from
            // the autosaves.
            Assert.True(File.Exists(Path.Combine(Folder, "LogbookJSON.save")));
            // Quitting saves the game (TwoSavesBody counts on the save at quit), unlike the end of
            // AutosaveBody.
            player.Execute("quit");
        }

        public static void ContinuedLogbookBody()
        {
            // the save's cookbook is a revision older (version 1, revision 0): the game upgrades the save as it loads it
            File.WriteAllBytes(Path.Combine(Folder, "cookbook", "version.pb"), new byte[] { 8, 1 });
            Player player = GameStart.NewGame(Folder);
            // The log shows the save was upgraded from the older cookbook.
            Assert.Contains("update cookbook from doUpgrade", GameStart.Log);
            Assert.Equal(27f, Amount("resource_wood"));
            Assert.Equal(6f, Get<Build>("build_shelter_1").Amount.Current);
            // Eve's last work, the driftwood, ended before the quit, and the continued save kept
            // that.
            Assert.Null(Get<Person>("person_eve").Assignment);
            player.Execute("call /LogbookView LogbookView.Show");
            player.Execute("tick 4");
            string logbook = player.Execute("show /LogbookView");
            Assert.Contains(Localization.Get(30025), logbook);
            // The chosen answer shows in quotes, so the logbook came back from LogbookJSON.save.
            Assert.Contains("\"" + Localization.Get(30028) + "\"", logbook);
        }

        /// <summary>
        /// The first start leaves two autosaves and damages the newer one; the second start must
        /// load the older one.
        /// </summary>
        [Fact]
        public void ADamagedNewestSaveFallsBackToTheOneBefore() => RunInFolder(nameof(TwoSavesBody), nameof(FallBackBody));

        public static void TwoSavesBody()
        {
            Player player = GameStart.NewGame(Folder);
            SendAll(player, "build_shelter_1");
            player.Execute("tick 1");
            // a day is skipped, and the game quits before the work is seen to end
            Hourglass.AddOffset(TimeSpan.FromDays(1));
            player.Execute("quit");
            string[] saves = Directory.GetFiles(Path.Combine(Folder, "DriftwoodIsland", "autosave"), "sg_*.pb");
            // At least two saves: the one that sending the people schedules, and the one at quit.
            Assert.True(saves.Length >= 2);
            // the newest save (the one at quit, a day later) is damaged
            File.WriteAllBytes(saves.OrderBy(SaveLoadUtil.GetIndexFromPath).Last(), new byte[] { 1, 2, 3 });
        }

        public static void FallBackBody()
        {
            GameStart.NewGame(Folder);
            // Two load tries: the damaged newest save, then the one before it.
            Assert.Equal(2, GameStart.Log.Count(x => x.StartsWith("Trying to load game from")));
            // the autosave before: the day not skipped, the people still at work, nothing built yet
            Assert.Equal(TimeSpan.Zero, Hourglass.Offset);
            Build shelter = Get<Build>("build_shelter_1");
            Assert.Equal(AssignmentState.WORK, shelter.Assignment.State);
            Assert.Equal(0f, shelter.Amount.Current);
        }

        [Fact]
        public void SendPeopleToWork() => NewProcess.Run<CoreJobsTests>(nameof(SendPeopleBody));

        public static void SendPeopleBody()
        {
            Player player = GameStart.NewGame();
            Forage driftwood = Get<Forage>("forage_driftwood");
            Person robert = Get<Person>("person_robert");
            Assert.StartsWith("clicked", player.Execute("click <forage_driftwood>"));
            player.Execute("tick 0.5");
            // The click makes the driftwood the dial's current model, the place the cards are
            // thrown at.
            Assert.Same(driftwood, Game.ForageView.CurrentModel);

            Send(player, "person_robert", "forage_driftwood");
            Assert.Same(driftwood, robert.Assignment.Location);
            // the work waits until every card is thrown
            player.Execute("tick 1.5");
            // With one of three cards thrown, the work is only READY.
            Assert.Equal(AssignmentState.READY, driftwood.Assignment.State);
            Send(player, "person_eve", "forage_driftwood");
            Send(player, "person_adam", "forage_driftwood");
            player.Execute("tick 1.5");
            Assert.Equal(AssignmentState.WORK, driftwood.Assignment.State);
            Assert.Equal(3, driftwood.Assignment.People.Count);
            // a busy person can't be sent elsewhere
            Assert.False(ForageManager.Instance.CanAssign(Get<Forage>("forage_potions"), robert));

            Skip(player, 11);
            Assert.Null(driftwood.Assignment);
            Assert.Null(robert.Assignment);
            // four wood a person; the driftwood's amount grows by their forage skills (4 + 3 + 2)
            Assert.Equal(32f, Amount("resource_wood"));
            Assert.Equal(9f, driftwood.Amount.Current);
            // The resources view shows the new total.
            Assert.Contains("\"32\"", player.Execute("show /Game/resourcesView"));
            // the want of the first driftwood gives the berry bushes
            Assert.False(Get<Forage>("forage_berries").IsLocked());
        }

        [Fact]
        public void Forage() => NewProcess.Run<CoreJobsTests>(nameof(ForageBody));

        public static void ForageBody()
        {
            Player player = GameStart.NewGame();
            ForageDialView dial = Game.ForageView;
            // the handle opens the dial, whose list picks the forage
            player.Execute("click /Game/forageView/handleView");
            player.Execute("tick 1");
            Assert.True(dial.IsOpen);
            player.Execute("click /Game/forageView/containerTransform/<forage_driftwood>");
            player.Execute("call /Game/forageView ForageDialView.Close");
            player.Execute("tick 1");
            Assert.False(dial.IsOpen);
            // Closing the dial keeps the forage picked from its list as the current one.
            Assert.Same(Get<Forage>("forage_driftwood"), dial.CurrentModel);

            // rush: a gem ends the work at once
            SendAll(player, "forage_driftwood");
            Assert.True(Get<Forage>("forage_driftwood").IsBusyWorking());
            player.Execute("call /Game/forageView/handleView/rushButton RushStatView.OnClick");
            // One gem for the rush: 50 → 49.
            Confirm(player, "1");
            player.Execute("tick 3");
            Assert.Equal(49f, Amount("resource_gem"));
            // A rushed work gives its full gain: 20 + 12 = 32, as in SendPeopleBody.
            Assert.Equal(32f, Amount("resource_wood"));
            Assert.Null(Get<Forage>("forage_driftwood").Assignment);
            // after a second work, idle again, its list item shows the work's whole time, as its handle does
            SendAll(player, "forage_driftwood");
            Skip(player, 11);
            // "10s" is the driftwood's whole work time, which is why an 11-second skip always ends
            // it.
            Assert.Contains("\"10s\"", player.Execute("show /Game/forageView/containerTransform/<forage_driftwood>"));

            // potions are used at once, one a person, and the empty shelf leaves the dial
            Forage potions = Get<Forage>("forage_potions");
            player.Execute("click <forage_potions>");
            player.Execute("tick 0.5");
            SendAll(player, "forage_potions");
            player.Execute("tick 1");
            // Three people use up the shelf at once, so no work is left to wait on.
            Assert.True(potions.ItemAmount.IsEmpty());
            Assert.Null(Get<Person>("person_eve").Assignment);
            Assert.DoesNotContain("<forage_potions>", player.Execute("show /Game/forageView/containerTransform"));
        }

        [Fact]
        public void Build() => NewProcess.Run<CoreJobsTests>(nameof(BuildBody));

        public static void BuildBody()
        {
            Player player = GameStart.NewGame();
            Build shelter = Get<Build>("build_shelter_1");
            // A new game opens the build dial on the first shelter.
            Assert.Same(shelter, Game.BuildView.CurrentModel);
            // the dial opens from the bottom edge and closes back to it: the cards are still thrown at its handle
            player.Execute("click /Game/buildView/handleView");
            player.Execute("tick 2");
            Assert.True(Game.BuildView.IsOpen);
            // one category tab on at a time
            player.Execute("click itemsCategory/tab/toggle");
            // Turning the items tab on turns the buildings tab off.
            Assert.Equal("called Toggle.get_isOn = False", player.Execute("call buildingsCategory/tab/toggle Toggle.get_isOn"));
            player.Execute("click buildingsCategory/tab/toggle");
            // The buildings tab goes back on before the dial is closed, since the buy-now calls
            // below look in buildingsCategory.
            player.Execute("click /Game/buildView/handleView");
            player.Execute("tick 2");
            Assert.False(Game.BuildView.IsOpen);

            SendAll(player, "build_shelter_1");
            // 20 − 10 wood for the shelter.
            Assert.Equal(10f, Amount("resource_wood"));
            Skip(player, 31);
            // the build skills 2 + 1 + 3
            Assert.Equal(6f, shelter.Amount.Current);
            // "6/8": six of the shelter's eight done. Buy now pays the missing two for the single
            // gem confirmed below.
            Assert.Contains("\"6/8\"", player.Execute("show /Game/buildView/handleView"));

            // buy now: the rest for a gem
            player.Execute("call buildingsCategory/content/<build_shelter_1> BuildView.OnBuyNow");
            Confirm(player, "1");
            // Thirty seconds let the purchase finish and the camp show the shelter.
            player.Execute("tick 30");
            Assert.True(shelter.Amount.IsFull());
            Assert.Equal(49f, Amount("resource_gem"));
            Assert.Contains("CampItemView <build_shelter_1>", player.Execute("show /Game/campView"));
            // the shelter brings the reward box to the camp and the potions' refresh to the build dial
            Assert.Contains("RewardButton", player.Execute("show /Game/campView"));
            Assert.DoesNotContain("(inactive)", player.Execute("show /Game/buildView/potionRefresh"));
            Build hut = Get<Build>("build_shelter_2");
            Assert.False(hut.IsLocked());

            // the upgrade, bought with its missing wood, stone and parts: the hut takes the shelter's place
            player.Execute("call buildingsCategory/content/<build_shelter_2> BuildView.OnBuyNow");
            // Eight gems pay for all the hut's missing wood, stone and parts.
            Confirm(player, "8");
            player.Execute("tick 30");
            Assert.True(hut.Amount.IsFull());
            Assert.True(shelter.IsLocked());
            string camp = player.Execute("show /Game/campView");
            Assert.Contains("CampItemView <build_shelter_2>", camp);
            Assert.DoesNotContain("<build_shelter_1>", camp);

            // nothing left to pay the fire pit with: the card comes back and the missing things are shown
            Assert.Same(Get<Build>("build_fire_1"), Game.BuildView.CurrentModel);
            Assert.Equal(0f, Amount("resource_stone"));
            Send(player, "person_robert", "build_fire_1");
            // No assignment: the card came back instead of starting a work that can't be paid for.
            Assert.Null(Get<Person>("person_robert").Assignment);
            Assert.True(MissingView.instance.gameObject.activeSelf);
        }

        [Fact]
        public void LaborAndOfflineProduction() => NewProcess.Run<CoreJobsTests>(nameof(LaborBody));

        public static void LaborBody()
        {
            Player player = GameStart.NewGame();
            Send(player, "person_robert", "labor_lumber");
            // six wood an hour, by 1 + 0.2 x his forage skill 4
            Assert.Contains("\"+10.8\"", player.Execute("show /Game/laborView/handleView"));
            Skip(player, 600);
            // 600 s is a sixth of an hour: 10.8 / 6 = 1.8, and 20 + 1.8 = 21.8.
            Assert.Equal(21.8f, Amount("resource_wood"), 2);

            // an hour away: the tracker shows what was made; the boost's video fails (no ad), but a first boost is
            // free, and closing it gives the wood
            Engine.Pause(true);
            Hourglass.AddOffset(TimeSpan.FromHours(1));
            Engine.Pause(false);
            player.Execute("tick 3");
            player.Execute("call /LaborTrackerView LaborTrackerView.WatchAd");
            player.Execute("tick 1");
            Assert.Contains("\"10.8\"", player.Execute("show /LaborTrackerView"));
            player.Execute("call /LaborTrackerView LaborTrackerView.PayForReward");
            player.Execute("tick 1");
            // 16.2 = 10.8 × 1.5, the boosted hour.
            Assert.Contains("\"16.2\"", player.Execute("show /LaborTrackerView"));
            // The gems are untouched, since the first boost is free.
            Assert.Equal(50f, Amount("resource_gem"));
            player.Execute("call /LaborTrackerView LaborTrackerView.Hide");
            player.Execute("tick 2");
            // 21.8 + 16.2 = 38. The precision is 1 because the labor keeps making wood during the
            // ticks.
            Assert.Equal(38f, Amount("resource_wood"), 1);
            // Robert is still at the lumber, so the labor goes on after the tracker.
            Assert.Same(Get<Labor>("labor_lumber"), Get<Person>("person_robert").Assignment.Location);
        }

        [Fact]
        public void MechAndBirdCage() => NewProcess.Run<CoreJobsTests>(nameof(MechAndBirdCageBody));

        public static void MechAndBirdCageBody()
        {
            Player player = GameStart.NewGame();
            // the shelter, bought at once, brings the mech assembly and the bird cage
            player.Execute("call buildingsCategory/content/<build_shelter_1> BuildView.OnBuyNow");
            Confirm(player, "1");
            player.Execute("tick 30");

            // the crew of two assembles the mech, whose skills are theirs added up
            player.Execute("click /Game/laborView/containerTransform/<labor_mech_2>");
            player.Execute("tick 0.5");
            Send(player, "person_robert", "labor_mech_2");
            Send(player, "person_eve", "labor_mech_2");
            player.Execute("click ConfirmStatView001/button");
            player.Execute("tick 1");
            Mech mech = Get<Mech>("mech_2");
            Assert.False(mech.IsLocked());
            // 7 = Robert's forage skill 4 + Eve's 3.
            Assert.Equal(7f, mech.FindSkill(SkillType.FORAGE).Current);
            Assert.Contains("PersonView <mech_2>", player.Execute("show /Game/peopleView"));
            // An upgraded crew member is replaced in the crew.
            Person robert = Get<Person>("person_robert"), oliver = Get<Person>("person_oliver");
            // Oliver is the upgraded Robert; the mech's crew must follow the swap.
            PersonManager.Instance.Upgrade(robert, oliver);
            Assert.Contains(oliver, mech.Crew);
            Assert.DoesNotContain(robert, mech.Crew);

            // a bird from the debug tools lays essence in the cage
            player.Execute("call /Sandbox Sandbox.GenerateBird FORAGE COMMON");
            player.Execute("tick 0.5");
            // A Bird is a Person in the "person" group; Single fails if the tool made none or more
            // than one.
            Bird bird = Collection.GetGroup<Person>("person").OfType<Bird>().Single();
            player.Execute("click /Game/laborView/containerTransform/<bird_cage>");
            player.Execute("tick 0.5");
            Send(player, bird.Id, "bird_cage");
            Assert.Same(Get<Labor>("bird_cage"), bird.Assignment.Location);
            Skip(player, 3600);
            // Three essence after the hour; precision 2 allows for the ticks after the skip.
            Assert.Equal(3f, Amount("resource_essence"), 2);
        }
    }
}
