using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The logbook's jobs, each from a new game through the player: the story engine and the logbook, the
    /// achievements, a fight in a story, the hunts and the pirates' visit.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class StoryJobsTests
    {
        /// <summary>
        /// A new game's three castaways; Send sends all three together.
        /// </summary>
        private static readonly string[] Castaways = { "person_robert", "person_eve", "person_adam" };

        private static float Amount(string id) => Collection.GetObject<Item>(id).Amount.Current;

        // Picks the place in its dial, then throws each castaway's card at it (turning the cards to the person's).
        private static void Send(Player player, string target)
        {
            player.Execute("click " + target);
            player.Execute("tick 0.5");
            foreach (string person in Castaways)
            {
                // Only one card shows at a time. Up to three turns bring the person's card up; if
                // it is still not shown, the drag below fails.
                for (int i = 0; i < 3 && !player.Execute("show /Game/peopleView").Contains("<" + person + ">"); i++)
                    player.Execute("call /Game/peopleView PeopleView.CycleRight");
                Assert.StartsWith("dragged", player.Execute($"drag <{person}> {target}"));
                player.Execute("tick 0.5");
            }
        }

        // The game's time skip (TimeSkip adds to the Hourglass offset), then the frames that see it.
        private static void Skip(Player player, double seconds)
        {
            Hourglass.AddOffset(TimeSpan.FromSeconds(seconds));
            player.Execute("tick 3");
        }

        private static string Log(Player player) => player.Execute("show /LogbookView");

        // The logbook's choice buttons with their texts.
        private static MatchCollection Buttons(string log) => Regex.Matches(log, @"(LogbookChoiceButton\d+) \[Button, LogbookButton\]\s*\n\s*textField([^\n]*)");

        // Taps the logbook's choice whose button shows the text (its button calls its OnButtonClick).
        private static void Choose(Player player, string text)
        {
            // The text is matched as a substring, so the first button whose text contains it is
            // the one tapped.
            Match m = Buttons(Log(player)).FirstOrDefault(b => b.Groups[2].Value.Contains(text));
            Assert.True(m != null, "no choice " + text);
            Assert.StartsWith("clicked", player.Execute("click " + m.Groups[1].Value));
            player.Execute("tick 3");
        }

        private static bool Fighting(Player player) => !player.Execute("show /FightView").Contains("(inactive)");

        // Taps the attack button until the fight is over.
        private static void Attack(Player player)
        {
            // At most 60 taps, or 30 seconds of game time, so a fight that never ends cannot loop
            // forever.
            for (int i = 0; i < 60 && Fighting(player); i++)
            {
                player.Execute("click /FightView/attack");
                player.Execute("tick 0.5");
            }
            // Lets the fight's outcome reach the logbook.
            player.Execute("tick 3");
        }

        // The server answers: its time is enforced, and its title data hands on the remote settings.
        private static void Online(string key, string settings)
        {
            Hourglass.EnforceServerTime(true, DateTime.UtcNow);
            // ParseTalrorix takes the title data's key/value pairs; here only the one setting is
            // given.
            GlobalSettings.ParseTalrorix(new Dictionary<string, string> { { key, settings } });
        }

        // Forages driftwood (its want tells the first story) and ends that story.
        private static void FirstStory(Player player, string choice)
        {
            Send(player, "<forage_driftwood>");
            Skip(player, 11);
            Choose(player, choice);
        }

        [Fact]
        public void StoriesTellTheirPagesAndGiveWhatTheChoicesGainOrCost() => NewProcess.Run<StoryJobsTests>(nameof(StoryBody));

        public static void StoryBody()
        {
            Player player = GameStart.NewGame();
            // The driftwood's want tells the first story: a page of text with its choices, then the chosen page.
            Send(player, "<forage_driftwood>");
            Skip(player, 11);
            string log = Log(player);
            Assert.Contains(Localization.Get(30025), log);
            // The first page has two choices.
            Assert.Equal(2, Buttons(log).Count);
            Choose(player, Localization.Get(30026));
            log = Log(player);
            Assert.Contains(Localization.Get(30027), log);
            Assert.Equal(2, Buttons(log).Count);
            Assert.Contains(Localization.Get(30029), Buttons(log)[1].Groups[2].Value);
            float wood = Amount("resource_wood");
            Choose(player, Localization.Get(30028));
            // This choice gives 5 wood.
            Assert.Equal(wood + 5, Amount("resource_wood"));
            Assert.Empty(Collection.GetStories());
            // Ending the first story this way unlocks the berries.
            Assert.False(Collection.GetObject<Forage>("forage_berries").IsLocked());
            // The story is over: the logbook offers to close, and closes.
            Assert.Equal("called LogbookViewItemClose.OnClick", player.Execute("call LogbookViewItemClose001 LogbookViewItemClose.OnClick"));
            player.Execute("tick 2");
            Assert.Contains("(inactive)", Log(player));

            // The beach's story: a choice that costs gems asks twice, then pays, gives and writes the answer in.
            Send(player, "<explore_beach>");
            Skip(player, 21);
            float gems = Amount("resource_gem");
            Choose(player, Localization.Get(30035));
            // Until the dialog is confirmed, no gems are taken.
            Assert.Equal(gems, Amount("resource_gem"));
            // DoCallback is what confirming the dialog runs.
            Assert.Equal("called TwiceCheckView.DoCallback", player.Execute("call TwiceCheckView TwiceCheckView.DoCallback"));
            player.Execute("tick 3");
            Assert.Contains("\"" + Localization.Get(30035) + "\"", Log(player));
            // One gem is paid and one gear is given.
            Assert.Equal(gems - 1, Amount("resource_gem"));
            Assert.Equal(1f, Amount("part_gear"));
            Assert.Empty(Collection.GetStories());
            // A stack trace from the logbook or the story code would leave "at" frames in the game
            // log.
            Assert.DoesNotContain(GameStart.Log, l => l.Contains("at DriftwoodIsland.Logbook") || l.Contains("at DriftwoodIsland.Story"));
        }

        [Fact]
        public void AnAchievementCountsItsEventsAndItsRewardIsClaimedInItsView() => NewProcess.Run<StoryJobsTests>(nameof(AchievementBody));

        public static void AchievementBody()
        {
            Player player = GameStart.NewGame();
            // Three potions drunk: the healer's first achievement (three heals) is done, its reward waits.
            Send(player, "<forage_potions>");
            Skip(player, 2);
            // Each drunk potion counts as a heal, and three complete the first healer achievement.
            Achievement healer = AchievementManager.instance.GetAchievement("achievement_healer_1");
            Assert.True(healer.IsCompleted);
            Assert.False(healer.IsClaimed);
            // The taskmaster achievement counts the one job done.
            Assert.Equal(1f, AchievementManager.instance.GetAchievement("achievement_taskmaster_1").counter);

            player.Execute("call /AchievementsView AchievementsView.Show");
            player.Execute("tick 1");
            string shown = player.Execute("show /AchievementsView");
            // Finds the item whose claim text shows the 5-gem reward.
            Match item = Regex.Match(shown, @"(AchievementItem\d+) \[AchievementItem\]\s*\n\s*textTitle[^\n]*\n\s*textDescription[^\n]*\n\s*textClaim[^\n]*""5""");
            Assert.True(item.Success, shown);
            Assert.Contains("\"" + string.Format(Localization.Get(263), 3) + "\"", shown);
            Assert.Contains("\"1/100\"", shown);
            float gems = Amount("resource_gem");
            player.Execute("call " + item.Groups[1].Value + " AchievementItem.OnClaimReward");
            player.Execute("tick 1");
            // The claim gives its 5 gems.
            Assert.Equal(gems + 5, Amount("resource_gem"));
            Assert.True(healer.IsClaimed);
            // The chain goes on: the next healer achievement (ten heals) is shown with the three counted.
            Assert.False(healer.IsVisible);
            Assert.Contains("\"3/10\"", player.Execute("show /AchievementsView"));
        }

        [Fact]
        public void AFightInAStoryIsFoughtInTheArenaAndItsOutcomeGoesOnInTheLogbook() => NewProcess.Run<StoryJobsTests>(nameof(FightBody));

        public static void FightBody()
        {
            Player player = GameStart.NewGame();
            FirstStory(player, Localization.Get(30030));
            // Foraging berries wakes the boar: the logbook shows it and offers the fight.
            UnityEngine.Random.InitState(3);
            Send(player, "<forage_berries>");
            Skip(player, 16);
            Assert.Contains(Localization.Get(30001), Log(player));
            Choose(player, Localization.Get(30002));
            string arena = player.Execute("show /FightView");
            Assert.True(Fighting(player));
            Assert.Contains("EnemyItemView001 [EnemyItemView]", arena);
            Assert.Equal(3, Regex.Matches(arena, @"PersonItemView\d+ \[PersonItemView\]").Count);
            // The people's total is 4 and the boar's is 2.
            Assert.Matches(@"peopleStatsText[^\n]*""4""\s*\n\s*enemyStatsText[^\n]*""2""", arena);

            Attack(player);
            Assert.Contains(Localization.Get(30003), Log(player));
            // No castaway came out of the fight with zero energy.
            Assert.True(Castaways.All(c => Collection.GetObject<Person>(c).Energy.Current > 0));
            float food = Amount("resource_food");
            Choose(player, Localization.Get(30004));
            // This choice gives 10 food.
            Assert.Equal(food + 10, Amount("resource_food"));
            Assert.Empty(Collection.GetStories());
        }

        [Fact]
        public void AnEscapedFightWaitsAtItsPlaceAndGoesOnWhenPeopleComeBack() => NewProcess.Run<StoryJobsTests>(nameof(EscapeBody));

        public static void EscapeBody()
        {
            Player player = GameStart.NewGame();
            FirstStory(player, Localization.Get(30030));
            Forage berries = Collection.GetObject<Forage>("forage_berries");
            Send(player, "<forage_berries>");
            Skip(player, 16);
            Choose(player, Localization.Get(30002));
            player.Execute("click /FightView/escape");
            player.Execute("tick 3");
            // The telling ends for now (the logbook may close, other stories may be told), the story waits at the bushes.
            Assert.False(Fighting(player));
            Assert.Empty(Collection.GetStories());
            Story waiting = Assert.Single(berries.Stories);
            // The story keeps its place, with its telling starting at the fight.
            Assert.StartsWith("<fight", waiting.Telling);
            Assert.Contains("LogbookViewItemClose", Log(player));

            // People who forage there again meet the boar at once, with the story where it was left.
            Send(player, "<forage_berries>");
            Skip(player, 16);
            Assert.True(Fighting(player));
            // The same story object is told on, not a new one.
            Assert.Same(waiting, Assert.Single(Collection.GetStories()));
            Assert.Equal(3, waiting.People.Count);
            // The boar's page shows once, so the story did not start over.
            Assert.Single(Regex.Matches(Log(player), Regex.Escape(Localization.Get(30001))));
        }

        [Fact]
        public void AHuntSpawnsABeastOnTheMapWhoseFightsGiveThePrizes() => NewProcess.Run<StoryJobsTests>(nameof(HuntBody));

        public static void HuntBody()
        {
            Player player = GameStart.NewGame();
            // Seeded so the hunt's beast and prizes are the same on every run.
            UnityEngine.Random.InitState(7);
            // A hunt of 3600 shows "59m" on its timer once some time has passed.
            Online("huntSettings", "{\"_huntDuration\":3600,\"_huntCooldown\":600}");
            // A fifth of the beach discovered starts the hunts: the trophy shelf's story, and a beast on the map.
            Send(player, "<explore_beach>");
            Skip(player, 21);
            Choose(player, Localization.Get(30036));
            Choose(player, Localization.Get(30011));
            Assert.True(Collection.World.UseHunt);
            Assert.Equal(HuntStateType.Active, HuntManager.GetState().Type);
            HuntExplore hunt = Assert.Single(Collection.GetGroup<HuntExplore>("explore"));
            Assert.Contains("CollectionView", player.Execute("show /Game/buildView"));
            string map = player.Execute("show /Game/exploreView/containerTransform");
            Assert.Matches(@"HuntItemView\d+ \[HuntItemView <" + hunt.Id + @">\]\s*\n\s*timerText[^\n]*""59m""", map);

            // Sending people to it tells its story: the first fight of the hunt.
            Send(player, "<" + hunt.Id + ">");
            Skip(player, 2);
            Assert.Same(hunt, Assert.Single(Collection.GetStories()).Location);
            // The beast's hit chance is the one the hunt gives its first tier.
            Assert.Equal(0.1f, StoryManager.GetEnemy(Collection.GetStories()[0]).Roll);
            Choose(player, Localization.Get(30066));
            Attack(player);
            // The prize line is the localized text with "{0}" removed, followed by "+amount name".
            Match prize = Regex.Match(Log(player), Regex.Escape(Localization.Get(30070).Replace("{0}", "")) + @"\+(\d+) (\w+)");
            Assert.True(prize.Success);
            Item item = Collection.GetGroup<Item>("resource").Single(r => r.DescriptionInfo.Title == prize.Groups[2].Value);
            float before = item.Amount.Current;
            Choose(player, Localization.Get(30071));
            // The prize is capped at the store's maximum.
            Assert.Equal(Math.Min(before + int.Parse(prize.Groups[1].Value), item.Amount.Max), item.Amount.Current);
            // The hunt goes on to its second fight, with the same people.
            Assert.Equal(2, HuntManager.GetState().Data.Tier);
            Assert.Contains(Localization.Get(30074), Log(player));
            Assert.Equal(3, Assert.Single(Collection.GetStories()).People.Count);
        }

        [Fact]
        public void ThePiratesVisitAndTheirChallengeIsPlayedOverVisitsForAReward() => NewProcess.Run<StoryJobsTests>(nameof(PiratesBody));

        // The beach and the bay discovered, each story on the way ended with its first choice.
        private static void DiscoverTheBay(Player player)
        {
            Send(player, "<explore_beach>");
            Skip(player, 21);
            Choose(player, Localization.Get(30036));
            // The bay is explored twice; each time, up to three stories are ended by their first
            // button.
            for (int i = 0; i < 2; i++)
            {
                Send(player, "<explore_bay>");
                Skip(player, 61);
                for (int story = 0; story < 3 && Buttons(Log(player)).Count > 0; story++)
                {
                    player.Execute("call " + Buttons(Log(player))[0].Groups[1].Value + " LogbookButton.OnButtonClick");
                    player.Execute("tick 3");
                }
            }
        }

        // The pirates' visit, begun an hour ago, comes with the bay discovered (their first story, and their cove on the map).
        private static PirateData PiratesCome(Player player, int seed)
        {
            UnityEngine.Random.InitState(seed);
            // Minutes since Hourglass.EPOCH; the visit starts 60 of them earlier. Invariant
            // culture keeps the decimal point valid in the JSON.
            double now = (DateTime.UtcNow - Hourglass.EPOCH).TotalMinutes;
            Online("pirateSettings", "{\"Visit\":{\"_start\":" + (now - 60).ToString(CultureInfo.InvariantCulture) + ",\"_delay\":20160,\"_duration\":10080}}");
            DiscoverTheBay(player);
            return PirateManager.GetState().Data;
        }

        public static void PiratesBody()
        {
            Player player = GameStart.NewGame();
            PirateData data = PiratesCome(player, 7);
            // The bay discovered brings the value packs too.
            Assert.True(Collection.World.UsePirates);
            Assert.DoesNotContain("(inactive)", player.Execute("show ValuePackManager/button/button"));
            Assert.Equal(PirateStateType.Active, PirateManager.GetState().Type);
            Assert.Contains(Localization.Get(30012), Log(player));
            Assert.Equal(ChallengeType.CAPTAIN, data.challenges.Last());

            // Each visit to the cove plays the challenge on (the first visit starts with the pirates' story), until it
            // is won; then its reward is told.
            float gems = Amount("resource_gem");
            // Up to ten visits, stopping as soon as the first challenge is won.
            for (int visit = 0; visit < 10 && data.challengeIndex == 0; visit++)
            {
                Send(player, "<explore_pirates>");
                Skip(player, 16);
                // On each page the buttons are tried in order until one changes the log, since a
                // choice may be refused. There are at most eight pages per visit.
                for (int step = 0; step < 8 && Buttons(Log(player)).Count > 0; step++)
                {
                    string log = Log(player);
                    foreach (Match b in Buttons(log))
                    {
                        player.Execute("call " + b.Groups[1].Value + " LogbookButton.OnButtonClick");
                        player.Execute("tick 3");
                        if (Log(player) != log) break;
                    }
                }
            }
            // Exactly one challenge was won.
            Assert.Equal(1, data.challengeIndex);
            Assert.Contains(Localization.Get(32001).Replace("{0}", ""), Log(player));
            // The visit is not completed, because challenges remain after the first.
            Assert.False(data.isCompleted);
            Assert.Contains("PirateCollectionView", player.Execute("show /Game/buildView"));
        }

        [Fact]
        public void OfflineTheBayDiscoveredShowsNoPirateCove() => NewProcess.Run<StoryJobsTests>(nameof(OfflineCoveBody));

        public static void OfflineCoveBody()
        {
            Player player = GameStart.NewGame();
            DiscoverTheBay(player);
            // Offline the bay is fully discovered, but without pirate settings no cove appears.
            Assert.True(Collection.GetObject<Explore>("explore_bay").Discover.Amount.IsFull());
            string map = player.Execute("show /Game/exploreView/containerTransform");
            Assert.Contains("<explore_jungle>", map);
            Assert.DoesNotContain("<explore_pirates>", map);
        }

        [Fact]
        public void APirateBetTakesItsStakeAndIsRefusedWithTooLittle() => NewProcess.Run<StoryJobsTests>(nameof(BetBody));

        public static void BetBody()
        {
            Player player = GameStart.NewGame();
            // Seed 14 makes the first challenge a bet.
            Assert.Equal(ChallengeType.BET, PiratesCome(player, 14).challenges[0]);
            // The first visit tells the pirates' story, then the bet: each contestant's choice shows its stake.
            Send(player, "<explore_pirates>");
            Skip(player, 16);
            Choose(player, Localization.Get(30015));
            // The bet is the choice whose text shows a resource sprite.
            string bet = Buttons(Log(player)).First(b => b.Groups[2].Value.Contains("sprite name=\"resource_")).Groups[2].Value;
            // Each stake's price and resource id, as the button shows them.
            var stake = Regex.Matches(bet, @"(\d+)<i><b><sprite name=""(\w+)""").Select(m => (price: float.Parse(m.Groups[1].Value), id: m.Groups[2].Value)).ToList();
            Assert.NotEmpty(stake);

            // With empty stores the bet is refused (what is missing shows); with full stores its stake is taken.
            player.Execute("call /ResourceTester ResourceTester.EmptyAll");
            Choose(player, bet);
            Assert.True(MissingView.instance.gameObject.activeSelf);
            // A refused bet takes nothing; the stores stay at zero.
            Assert.All(stake, s => Assert.Equal(0f, Amount(s.id)));
            player.Execute("call /ResourceTester ResourceTester.FillAll");
            float[] full = stake.Select(s => Amount(s.id)).ToArray();
            Choose(player, bet);
            for (int i = 0; i < stake.Count; i++)
                Assert.Equal(full[i] - stake[i].price, Amount(stake[i].id), 3);
        }
    }
}
