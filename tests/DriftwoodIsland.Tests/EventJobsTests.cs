using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The live events, the temple isle, the damsel's castle and the remote settings. The network is closed: the title
    /// server (TalrorixConnection, whose address the Loader scene sets) answers from local files, and the live
    /// events' dates that an earlier online start of the game kept stand in the data folder's PlayerPrefs.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class EventJobsTests
    {
        private static string NewFolder(string liveEventSettings = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "driftwood-events-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (liveEventSettings != null)
                File.WriteAllText(Path.Combine(folder, "playerprefs.json"),
                    "{\"liveEventSettings\":{\"string\":" + JsonSerializer.Serialize(liveEventSettings) + "}}");
            return folder;
        }

        // One live event's remote setting: teased an hour before its start, active for two hours.
        private static string Setting(string name, DateTime start, string more = "") =>
            "{\"events\":[{\"name\":\"" + name + "\",\"start\":\"" + start.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) +
            "\",\"durationTease\":\"3600\",\"durationEvent\":\"7200\"" + more + "}]}";

        // Several live events' remote settings in one.
        private static string Settings(params string[] settings) => "{\"events\":[" + string.Join(",", Array.ConvertAll(settings, s => s[11..^2])) + "]}";

        // The title server answers from the data folder's server/ (its time: now; its title data, if any), where the
        // player's Loader scene points it; the game asks it when it comes back to the foreground.
        private static void ServerAnswers(Player player, string folder, string titleData = null)
        {
            string server = Path.Combine(folder, "server");
            Directory.CreateDirectory(server);
            File.WriteAllText(Path.Combine(server, "GetServerTime.ashx"), DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            if (titleData != null) File.WriteAllText(Path.Combine(server, "GetTitleData.ashx"), titleData);
            Resume(player, 0);
        }

        // The time skip (the Hourglass offset that the TimeSkip tool adds), then the game goes to the background and back
        // (and stays until the check of the server time has given up waiting, after five seconds).
        private static void Resume(Player player, double minutes)
        {
            Hourglass.AddOffset(TimeSpan.FromMinutes(minutes));
            Engine.Pause(true);
            player.Execute("tick 1");
            Engine.Pause(false);
            player.Execute("tick 6");
        }

        // The three castaways explore the place, work after work, until it is discovered.
        private static void Explore(Player player, string id, double seconds)
        {
            for (int work = 0; work < 3 && !Collection.GetObject<Explore>(id).Discover.Amount.IsFull(); work++)
            {
                player.Execute("click <" + id + ">");
                player.Execute("tick 0.5");
                foreach (string person in new[] { "robert", "eve", "adam" })
                {
                    player.Execute("drag <person_" + person + "> <" + id + ">");
                    player.Execute("tick 0.5");
                }
                Hourglass.AddOffset(TimeSpan.FromSeconds(seconds));
                player.Execute("tick 3");
            }
            Assert.True(Collection.GetObject<Explore>(id).Discover.Amount.IsFull(), id);
        }

        // A tap on the logbook's choice that shows the text.
        private static void Choose(Player player, string text)
        {
            Match m = Regex.Match(player.Execute("show LogbookView"), @"(LogbookChoiceButton\d+) \[Button, LogbookButton\]\s*\n\s*textField[^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no choice " + text);
            player.Execute("call " + m.Groups[1].Value + " LogbookButton.OnButtonClick");
            player.Execute("tick 3");
        }

        private static LiveEventBase LiveEvent(string id) => LiveEventDispatcher.instance.LiveEvents.Find(e => e.Id == id);

        private static LiveEventFlowState State(LiveEventBase liveEvent) => LiveEventDispatcher.instance.FlowState(liveEvent);

        [Fact]
        public void SeasonalEvent() => NewProcess.Run<EventJobsTests>(nameof(SeasonalEventBody));

        public static void SeasonalEventBody()
        {
            string settings = Setting("christmas", DateTime.UtcNow.AddMinutes(30));
            string folder = NewFolder(settings);
            Player player = GameStart.NewGame(folder);
            LiveEventBase christmas = LiveEvent("christmas");

            // Without the server's time the dates don't count.
            Assert.Equal(LiveEventFlowState.OFFLINE, State(christmas));
            Assert.False(christmas.SaveData.IsTeased);

            // The map is open: the event's timer counts down to its start, then to its end.
            player.Execute("click /Game/exploreView/handleView");
            player.Execute("tick 3");
            // The title server adds the winter and xmas events, begun ten minutes ago (winter once the beach is explored).
            DateTime begun = DateTime.UtcNow.AddMinutes(-10);
            settings = Settings(settings, Setting("winter", begun, ",\"unlockLocationId\":\"explore_beach\""), Setting("xmas", begun));
            ServerAnswers(player, folder, "{\"liveEventSettings\":" + JsonSerializer.Serialize(settings) + "}");
            Assert.Equal(LiveEventFlowState.TEASING, State(christmas));
            Assert.True(christmas.SaveData.IsTeased);
            Assert.Contains("\"" + Localization.Get(577) + "\"", player.Execute("show /Game/exploreView/content"));
            Assert.Matches("textTime .*\"(29|30)m", player.Execute("show " + christmas.Timer.name));

            Resume(player, 40);
            Assert.Equal(LiveEventFlowState.ACTIVE, State(christmas));
            Assert.True(christmas.SaveData.IsStarted);
            Assert.Contains("\"" + Localization.Get(578) + "\"", player.Execute("show /Game/exploreView/content"));
            Assert.Matches("textTime .*\"1h (49|50)m\"", player.Execute("show " + christmas.Timer.name));
            player.Execute("call " + christmas.Timer.name + " LiveEventTimer.ShowInfo");
            player.Execute("tick 1");
            Assert.Matches("timerTime .*\"1h (49|50)m\"", player.Execute("show ChristmasRewardView001"));

            // Winter tells its story on the ice floe once the beach is explored: its choice opens the floe, whose garden
            // story comes once the floe is explored.
            Explore(player, "explore_beach", 25);
            Choose(player, Localization.Get(30036));
            Choose(player, Localization.Get(30066));
            Explore(player, "explore_ice", 125);
            Assert.Contains(Localization.Get(30056), player.Execute("show LogbookView"));
            // The xmas reward view stays open on the elf that socks buy.
            player.Execute("call " + LiveEvent("xmas").Timer.name + " LiveEventTimer.ShowInfo");
            player.Execute("tick 1");
            Assert.Contains(Localization.Get(32132), player.Execute("show XmasRewardView001"));

            Resume(player, 120);
            Assert.Equal(LiveEventFlowState.ENDED, State(christmas));
            Assert.True(christmas.SaveData.IsEnded);
            Assert.Null(christmas.Timer);
            Assert.True(Collection.TryGetString("christmas_save", out string saved));
            Assert.Contains("\"IsEnded\":true", saved);
        }

        [Fact]
        public void DamselCastle() => NewProcess.Run<EventJobsTests>(nameof(DamselCastleBody));

        public static void DamselCastleBody()
        {
            // The remote setting lets the beach tease and open the castle.
            string folder = NewFolder(Setting("castle", DateTime.UtcNow.AddMinutes(-10), ",\"teaseLocationId\":\"explore_beach\",\"unlockLocationId\":\"explore_beach\""));
            Player player = GameStart.NewGame(folder);
            ServerAnswers(player, folder);
            LiveEventBase castle = LiveEvent("castle");
            Assert.Equal(LiveEventFlowState.ACTIVE, State(castle));
            Assert.False(castle.SaveData.IsTeased);

            Explore(player, "explore_beach", 25);
            Assert.True(castle.SaveData.IsStarted);
            string map = player.Execute("show /Game/exploreView/content");
            Assert.Contains("[DamselIsleView]", map);
            Assert.Contains("\"" + Localization.Get(767) + "\"", map);
            Choose(player, Localization.Get(30036));
            Choose(player, Localization.Get(30040));
            Choose(player, Localization.Get(30044));

            // Each visit the witch's first riddle comes with the castle: it raises the castle and shows the quarries. The
            // next riddles ask for marble, each raising the castle a stage, or wait at the castle; a work at a quarry
            // gives marble (the castaways set out when the last one is sent).
            Item marble = Collection.GetObject<Item>("part_damsel_marble");
            void Riddles(int answers)
            {
                Choose(player, Localization.Get(30046));
                Assert.Equal("2", castle.SaveData.GetValue("stage"));
                Assert.Contains("<explore_marble_short>", player.Execute("show /Game/exploreView/containerTransform"));
                for (int stage = 3; stage < 3 + answers; stage++)
                {
                    Choose(player, Localization.Get(33010));
                    Assert.Equal(Math.Min(stage, 8).ToString(), castle.SaveData.GetValue("stage"));
                }
                if (answers < 7) Choose(player, Localization.Get(30060));
            }
            void Quarries()
            {
                string[] quarries = { "explore_marble_short", "explore_marble_manual", "explore_marble_long" }, people = { "robert", "eve", "adam" };
                for (int i = 0; i < 3; i++)
                {
                    player.Execute("click <" + quarries[i] + ">");
                    player.Execute("tick 0.5");
                    for (int c = 0; c < 3 && !player.Execute("show /Game/peopleView").Contains("<person_" + people[i] + ">"); c++)
                        player.Execute("call /Game/peopleView PeopleView.CycleRight");
                    player.Execute("drag <person_" + people[i] + "> <" + quarries[i] + ">");
                    player.Execute("tick 0.5");
                }
                Hourglass.AddOffset(TimeSpan.FromSeconds(65));
                player.Execute("tick 3");
                Choose(player, Localization.Get(33014));
                Choose(player, Localization.Get(33014));
            }
            // The visit ends after two minutes: the castle closes until the next one, which starts over.
            void VisitEnds()
            {
                Hourglass.AddOffset(TimeSpan.FromSeconds(56));
                player.Execute("tick 2");
                Assert.Equal("Waiting", castle.SaveData.GetValue("state"));
                Assert.True(Collection.GetObject<Explore>("explore_damsel").IsBlacklisted());
                Assert.Contains(Collection.GetStories(), s => s.Id == "story_damsel_fail");
                Hourglass.AddOffset(TimeSpan.FromSeconds(30));
                player.Execute("tick 2");
                Assert.Equal("Active", castle.SaveData.GetValue("state"));
                Assert.Equal("1", castle.SaveData.GetValue("stage"));
                Assert.True(Collection.GetObject<Explore>("explore_marble_short").IsBlacklisted());
                Assert.Empty(Collection.GetObject<Explore>("explore_damsel").Stories);
                Choose(player, Localization.Get(30048));
                Choose(player, Localization.Get(30044));
            }
            Riddles(0);
            Quarries();
            Assert.Equal(8f, marble.Amount.Current);
            VisitEnds();
            Riddles(4);
            Quarries();
            VisitEnds();

            // With marble for every riddle the castle goes through every stage to its end, and its people join.
            Riddles(7);
            Assert.True(castle.SaveData.IsCompleted);
            Assert.False(Collection.GetObject<Person>("person_damsel_princess").IsLocked());
            Assert.Equal(5f, marble.Amount.Current);
        }

        [Fact]
        public void DamselManagerVisit() => NewProcess.Run<EventJobsTests>(nameof(DamselManagerVisitBody));

        public static void DamselManagerVisitBody()
        {
            // The damsel's own remote setting: a visit of two minutes, every two and a half.
            string folder = NewFolder();
            Player player = GameStart.NewGame(folder);
            ServerAnswers(player, folder, "{\"damselEventSettings\":" + JsonSerializer.Serialize("{\"Visit\":{\"_delay\":150,\"_duration\":120}}") + "}");
            void Round(string id)
            {
                player.Execute("click <" + id + ">");
                player.Execute("tick 0.5");
                foreach (string person in new[] { "robert", "eve", "adam" })
                {
                    player.Execute("drag <person_" + person + "> <" + id + ">");
                    player.Execute("tick 0.5");
                }
                Hourglass.AddOffset(TimeSpan.FromSeconds(125));
                player.Execute("tick 3");
            }
            Explore(player, "explore_beach", 25);
            Choose(player, Localization.Get(30036));

            // Half the waterfall teases the castle: its isle comes up on the map.
            Round("explore_waterfall");
            Assert.True(DamselManager.instance.IsTeased());
            Assert.Contains("castleChunk6 [CanvasRenderer, Image, CastleChunk]", player.Execute("show DamselIslandView(Clone)"));
            Choose(player, Localization.Get(30040));

            // The whole valley starts the visit: the castle opens, its quarries stay hidden.
            Explore(player, "explore_waterfall", 65);
            Round("explore_valley");
            Explore(player, "explore_valley", 125);
            Assert.Equal(DamselStateType.Active, DamselManager.GetState().Type);
            Explore castle = Collection.GetObject<Explore>("explore_damsel");
            Assert.False(castle.IsLocked() || castle.IsBlacklisted());
            Assert.True(Collection.GetObject<Explore>("explore_marble_short").IsBlacklisted());
            Choose(player, Localization.Get(30042));

            // The visit ends: the castle closes; after the delay the next visit starts over.
            Hourglass.AddOffset(TimeSpan.FromSeconds(125));
            player.Execute("tick 2");
            Assert.Equal(DamselStateType.Waiting, DamselManager.GetState().Type);
            Assert.True(castle.IsBlacklisted());
            Assert.Contains(Collection.GetStories(), s => s.Id == "story_damsel_fail");
            double start = DamselManager.GetState().Data.startTime;
            Hourglass.AddOffset(TimeSpan.FromSeconds(30));
            player.Execute("tick 2");
            Assert.Equal(DamselStateType.Active, DamselManager.GetState().Type);
            Assert.True(DamselManager.GetState().Data.startTime > start + 150);
            Assert.False(castle.IsBlacklisted());
            Assert.Contains(Collection.GetStories(), s => s.Id == "story_damsel_intro_retry");
        }

        // The data folder that the temple test's two starts share.
        private static string TempleFolder => Environment.GetEnvironmentVariable("DRIFTWOOD_TEMPLE_TEST_FOLDER");

        [Fact]
        public void TempleIsle()
        {
            Environment.SetEnvironmentVariable("DRIFTWOOD_TEMPLE_TEST_FOLDER", NewFolder());
            NewProcess.Run<EventJobsTests>(nameof(TempleIsleBody));
            NewProcess.Run<EventJobsTests>(nameof(TempleAfterUpgradeBody));
        }

        public static void TempleIsleBody()
        {
            Player player = GameStart.NewGame(TempleFolder);
            Explore(player, "explore_beach", 25);
            Choose(player, Localization.Get(30036));
            Explore(player, "explore_delta", 125);
            Choose(player, Localization.Get(30038));
            Assert.True(TempleManager.instance.IsInitialized);
            Assert.Contains("TempleIsleView(Clone) [TempleIsleView", player.Execute("show /Game/exploreView/content"));

            Explore(player, "explore_pier", 65);
            Choose(player, Localization.Get(30062));
            Assert.True(TempleManager.instance.IsCompleted);
            Item coral = Collection.GetObject<Item>(TempleManager.CORAL_ID);
            Item gem = Collection.GetObject<Item>("resource_gem");
            Assert.Equal(300f, coral.Amount.Current);
            float gems = gem.Amount.Current;

            // A tap on the isle spends the corals on the temple's first hall, for a gem.
            player.Execute("click TempleIsleView(Clone)");
            player.Execute("tick 0.2");
            Assert.Contains(Localization.Get(569), player.Execute("show ToastView"));
            Assert.Equal(0f, coral.Amount.Current);
            Assert.Equal(gems + 1, gem.Amount.Current);
            Assert.True(Collection.TryGetString("templeEvent", out string saved));
            Assert.Contains("\"currentStage\":0", saved);

            // Too few corals for the next hall.
            player.Execute("tick 3");
            player.Execute("call TempleIsleView(Clone) TempleIsleView.OnClick");
            player.Execute("tick 0.2");
            Assert.Contains("0 / 500", player.Execute("show ToastView"));
            Assert.Equal(gems + 1, gem.Amount.Current);

            // The story goes on to the coral's production: its reward button shows on the isle, and online a tap on it
            // collects the coral grown since.
            Choose(player, Localization.Get(30060));
            string isle = player.Execute("show TempleIsleView(Clone)");
            Assert.Contains("templeReward0", isle);
            Assert.DoesNotContain("templeReward1", isle);
            ServerAnswers(player, player.DataFolder);
            Hourglass.AddOffset(TimeSpan.FromSeconds(60));
            player.Execute("tick 2");
            Assert.StartsWith("clicked", player.Execute("click templeReward0/CollectButton"));
            Assert.InRange(coral.Amount.Current, 2f, 3f);

            // The cookbook that the game was played under is older than the game's.
            Collection.SaveLoad.SaveCookBookVersion(new CookBookVersion { Version = 0 });
            player.Execute("quit");
        }

        // Continued under a newer cookbook, the game upgrades the save and the temple keeps its cleared hall.
        public static void TempleAfterUpgradeBody()
        {
            Player player = GameStart.NewGame(TempleFolder);
            Assert.True(Collection.TryGetString("temple_event_2019_save", out _));
            Assert.True(TempleManager.instance.IsCompleted);
            player.Execute("call TempleIsleView(Clone) TempleIsleView.OnClick");
            player.Execute("tick 0.2");
            Assert.Contains(" / 500", player.Execute("show ToastView"));
        }

        [Fact]
        public void RemoteConfig() => NewProcess.Run<EventJobsTests>(nameof(RemoteConfigBody));

        public static void RemoteConfigBody()
        {
            string folder = NewFolder();
            Player player = GameStart.NewGame(folder);

            // Offline: the game's own defaults.
            player.Execute("call /Game/shopView ShopView.Open Gem");
            player.Execute("tick 1");
            string shop = player.Execute("show /Game/shopView");
            Assert.DoesNotContain("<gem_shop_item_1>", shop);
            Assert.Contains("<gem_shop_item_7>", shop);
            Assert.Equal(600, GlobalSettings.GetValue(GlobalSettings.Category.CARD_PACK_COST));
            Assert.Null(LiveEvent("xmas").Setting);

            // A title data answer that isn't JSON: the game's handler throws, and the game goes on with its settings.
            ServerAnswers(player, folder, "not json");
            Assert.Equal(600, GlobalSettings.GetValue(GlobalSettings.Category.CARD_PACK_COST));

            string settings = Setting("xmas", DateTime.UtcNow.AddDays(3));
            ServerAnswers(player, folder, "{\"shopItemsHide\":\"gem_shop_item_7\",\"cardPackCost\":\"450\",\"liveEventSettings\":" + JsonSerializer.Serialize(settings) + "}");
            player.Execute("call /Game/shopView ShopView.Open Gem");
            player.Execute("tick 1");
            shop = player.Execute("show /Game/shopView");
            Assert.Contains("<gem_shop_item_1>", shop);
            Assert.DoesNotContain("<gem_shop_item_7>", shop);
            Assert.Equal(450, GlobalSettings.GetValue(GlobalSettings.Category.CARD_PACK_COST));
            Assert.Equal(LiveEventFlowState.NONE, State(LiveEvent("xmas")));

            // Kept for the next start, which may be offline.
            Assert.Equal("450", PlayerPrefs.GetString(GlobalSettings.PLAYFAB).Split(',')[(int)GlobalSettings.Category.CARD_PACK_COST]);
            Assert.EndsWith("gem_shop_item_7", PlayerPrefs.GetString(GlobalSettings.SHOP_ITEMS_HIDE));
            Assert.Equal(settings, PlayerPrefs.GetString(GlobalSettings.LIVE_EVENT_SETTINGS));
        }

        [Fact]
        public void AddendumReplacesTheCookbooksEntries() => NewProcess.Run<EventJobsTests>(nameof(AddendumBody));

        public static void AddendumBody()
        {
            string cookbook = Resources.Load<TextAsset>("driftwoodisland").text;
            string addendumXml = "<content version=\"2\" revision=\"3\" tag=\"b\">" +
                "<forage id=\"forage_driftwood\"><duration seconds=\"5\"/><gain><itemAmount id=\"resource_wood\" current=\"9\"/></gain></forage>" +
                "<forage id=\"forage_nowhere\"><duration seconds=\"5\"/><gain><itemAmount id=\"resource_wood\" current=\"1\"/></gain></forage>" +
                "<shopItem id=\"gem_shop_item_3\" type=\"gem\"><cost sku=\"gems.third.b\" value=\"4.99\"/>" +
                "<gain id=\"resource_gem\" value=\"2000\"><itemModifier id=\"resource_gem\" current=\"2000\"/></gain></shopItem>" +
                "<override name=\"halfCost\" use=\"true\" value=\"5\"/><override name=\"rushType\" use=\"true\" value=\"reloaded\"/>" +
                "</content>";
            Factory factory = new Factory();
            CookBook addendum = factory.CreateAddendum(cookbook, addendumXml);
            Assert.Equal("b", addendum.Tag);
            Assert.False(addendum.VersionOverride.UseSteamEngine);
            Assert.True(addendum.VersionOverride.UseHalfRushCost);
            Assert.Equal(5, addendum.VersionOverride.HalfRushCost);
            Assert.Equal(RushType.RELOADED, addendum.VersionOverride.RushType);

            CookBook target = Collection.CookBook;
            Base old = target.Objects["forage_driftwood"];
            factory.ApplyAddendum(addendum, target);
            Assert.Equal(2, target.Version);
            Assert.Equal(3, target.Revision);
            Assert.Same(addendum.VersionOverride, target.VersionOverride);
            Forage forage = (Forage)target.Objects["forage_driftwood"];
            Assert.Equal(9f, forage.ItemAmount.Current);
            Assert.Contains(forage, target.Groups["forage"]);
            Assert.DoesNotContain(old, target.Groups["forage"]);
            Assert.False(target.Objects.ContainsKey("forage_nowhere"));
            Assert.Contains("gems.third.b", target.ShopItems["gem_shop_item_3"].Content);
        }
    }
}
