using System;
using System.Linq;
using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The explore map and its work (discover, search and the story of the find), the dialogs that pay what is missing
    /// or ask twice, the rehab and the speed-ups, each from a new game through the player.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class ExploreJobsTests
    {
        // Throws each castaway's card at the dial that shows the target, as the player does.
        private static void Send(Player player, string target, params string[] people)
        {
            foreach (string person in people)
            {
                // A reply that doesn't start with "dragged" fails at the card that didn't go. A
                // drop the game refuses still replies "dragged" (MissingBody), so callers check
                // the assignment themselves.
                Assert.StartsWith("dragged", player.Execute($"drag <{person}> {target}"));
                // Half a second of frames lets each drop be handled before the next card is
                // thrown.
                player.Execute("tick 0.5");
            }
        }

        /// <summary>
        /// A new game's three castaways; Send throws them in this order.
        /// </summary>
        private static readonly string[] Castaways = { "person_robert", "person_eve", "person_adam" };

        // The game's time skip (TimeSkip adds to the Hourglass offset), then the frames that see it.
        private static void Skip(Player player, double seconds)
        {
            // Frames don't move the game clock (GameStart turns real time off), so only this
            // offset makes timed work end.
            Hourglass.AddOffset(TimeSpan.FromSeconds(seconds));
            // Three seconds of frames let the game see the new time and finish the work that
            // ended.
            player.Execute("tick 3");
        }

        // Taps the logbook's choice whose button shows the text (its inspector-wired OnButtonClick).
        private static void Choose(Player player, string text)
        {
            string log = player.Execute("show LogbookView");
            // The button's name is captured, and the text must sit on the textField line just
            // under it. Regex.Escape keeps the text literal.
            Match m = Regex.Match(log, @"(LogbookChoiceButton\d+) \[Button, LogbookButton\]\s*\n\s*textField[^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no choice " + text + " in " + log);
            // The exact reply shows that the method was found and called, not just that the object
            // exists.
            Assert.Equal("called LogbookButton.OnButtonClick", player.Execute("call " + m.Groups[1].Value + " LogbookButton.OnButtonClick"));
            player.Execute("tick 3");
        }

        private static float Amount(string id) => Collection.GetObject<Item>(id).Amount.Current;

        /// <summary>
        /// The body runs in a process of its own, so the Collection and the scenes start fresh.
        /// nameof keeps the fact and its body in step on a rename.
        /// </summary>
        [Fact]
        public void ExploringDiscoversTheBeachThenItsSearchTellsAndGivesTheFind() => NewProcess.Run<ExploreJobsTests>(nameof(ExploreBody));

        public static void ExploreBody()
        {
            Player player = GameStart.NewGame();
            Explore beach = Collection.GetObject<Explore>("explore_beach");
            // The map shows the beach, its handle what discovering it takes; refreshing the map throws nothing.
            Assert.Contains("ExploreView <explore_beach>", player.Execute("show /Game/exploreView/containerTransform"));
            string handle = player.Execute("show /Game/exploreView/handleView");
            // A new game's beach shows none of its 6 discovered and a 20 s trip.
            Assert.Contains("\"0/6\"", handle);
            Assert.Contains("\"20s\"", handle);
            // A throw in the map's refresh would log a stack frame through ExploreMapView, so none
            // may appear in the game's log.
            Assert.DoesNotContain(GameStart.Log, line => line.Contains("at DriftwoodIsland.ExploreMapView"));

            // Discover: all three go, the food is paid, and 20 s later the beach is discovered and searchable.
            Send(player, "<explore_beach>", Castaways);
            // 8 is a new game's food less the beach's 2, paid once for the whole group.
            // MissingBody pays the same 2 for three castaways.
            Assert.Equal(8f, Amount("resource_food"));
            // One second past the 20 s shown on the handle, so the trip has surely ended.
            Skip(player, 21);
            Assert.True(beach.Discover.Amount.IsFull());
            Assert.True(beach.IsSearch());
            Assert.True(Collection.World.UseParts);
            // Its story tells of the wreck; leaving it shows the bay on the map.
            Choose(player, Localization.Get(30036));
            Assert.Contains("<explore_bay>", player.Execute("show /Game/exploreView/containerTransform"));

            // Search: its work ends in a generated story of the find, whose choice gives it.
            Send(player, "<explore_beach>", Castaways);
            Skip(player, 31);
            // Single fails on none as on several: the search must make exactly one generated
            // story.
            Story found = Collection.GetStories().Single(s => s.Generated == "search");
            Assert.Same(beach, found.Location);
            // Each itemModifier's id and current amount. The invariant culture reads "1.5" the
            // same on any machine, and a repeated id would throw in ToDictionary.
            var gains = Regex.Matches(found.Content, "<itemModifier id=\"(\\w+)\" current=\"([\\d.]+)\"").ToDictionary(g => g.Groups[1].Value, g => float.Parse(g.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture));
            Assert.NotEmpty(gains);
            // Amounts before the choice, so each gain is checked as a difference, not against a
            // fixed stock.
            var before = gains.Keys.ToDictionary(id => id, Amount);
            string log = player.Execute("show LogbookView");
            foreach (var gain in gains)
                Assert.Contains("\"+" + gain.Value + "\"", log);
            Choose(player, Localization.Get(2539));
            foreach (var gain in gains)
                Assert.Equal(before[gain.Key] + gain.Value, Amount(gain.Key));
            // Taking the find ends its story; no story is left.
            Assert.Empty(Collection.GetStories());
        }

        [Fact]
        public void AFriendsIslandIsMadeOnTheMapWithItsWantsAndCanBeExplored() => NewProcess.Run<ExploreJobsTests>(nameof(FriendIslandBody));

        public static void FriendIslandBody()
        {
            Player player = GameStart.NewGame();
            // The social connection reports a friend (no network here gives one) and the friends update, as on a login.
            SocialManager.instance.AddFriend(new DorneVo.FriendConnection { connection = DorneVo.ConnectionType.FACEBOOK, connectionId = "1001", locations = new[] { "explore_beach" } });
            // Null stands for the update's argument; the handlers run as on a login.
            SocialManager.instance.onFriendsUpdate.Invoke(null);
            player.Execute("tick 1");

            FriendExplore island = Collection.GetObject<FriendExplore>("explore_social_0_1001");
            Assert.Equal("friend", island.Generated);
            // Its island takes a free slot near the friend's last location.
            Slot slot = island.GetSlotBySlotId(), beach = Collection.GetObject<Explore>("explore_beach").GetSlotBySlotId();
            Assert.Same(island, slot.Owner);
            // The slot must lie within 100 units of the beach's slot, the friend's last location.
            Assert.True(Math.Sqrt(Math.Pow(slot.PosX - beach.PosX, 2) + Math.Pow(slot.PosY - beach.PosY, 2)) < 100);
            Assert.Contains("FriendItemView <explore_social_0_1001>", player.Execute("show /Game/exploreView/containerTransform"));
            Assert.Equal(9, Collection.GetWantsFromTrigger(island.Id).Count);

            // Picked on the map, it is explored as any island: 300 to discover, 50 minutes a trip.
            player.Execute("click <explore_social_0_1001>");
            player.Execute("tick 1");
            Assert.Contains("\"0/300\"", player.Execute("show /Game/exploreView/handleView"));
            Send(player, "/Game/exploreView/handleView", Castaways);
            // 3001 s, one second past a trip's 50 minutes.
            Skip(player, 50 * 60 + 1);
            // One trip adds 8 of the 300, so the island stays undiscovered.
            Assert.Equal(8f, island.Discover.Amount.Current);
        }

        [Fact]
        public void WhatIsMissingIsBoughtWithGemsAndAPaidChoiceIsAskedTwice() => NewProcess.Run<ExploreJobsTests>(nameof(MissingBody));

        public static void MissingBody()
        {
            Player player = GameStart.NewGame();
            // The resource tester empties the stock and fills the gems: the beach's 2 food can't be paid.
            player.Execute("call /ResourceTester ResourceTester.EmptyAll");
            player.Execute("call /ResourceTester ResourceTester.Fill resource_gem");
            player.Execute("tick 1");
            Assert.Contains("\"0\"", player.Execute("show <resource_food>"));
            player.Execute("call /Game/resourcesView ResourceListView.OnClick");
            Assert.True(Game.ShopView.IsOpen(ShopItemType.Resource));
            // The drag still replies "dragged", but with no food the castaway gets no assignment
            // and the missing dialog opens.
            Send(player, "<explore_beach>", "person_robert");
            Assert.Null(Collection.GetObject<Person>("person_robert").Assignment);
            string missing = player.Execute("show MissingView");
            // The expected text holds the dump's newline and indent, so the "2" must be the
            // MissingItem's own text child.
            Assert.Contains("MissingItem001 [MissingItem]\n      text [CanvasRenderer, TextMeshProUGUI] \"2\"", missing);
            Assert.Contains("\"1<i><b><sprite name=resource_gem></b></i>\"", missing);
            // Paying the gems buys the food; then the castaway goes.
            player.Execute("call MissingView MissingView.Purchase");
            player.Execute("tick 1");
            Assert.Equal(2f, Amount("resource_food"));
            // The tester's fill less the one gem paid for the 2 food.
            Assert.Equal(99999f, Amount("resource_gem"));
            Assert.Contains("MissingView (inactive)", player.Execute("show MissingView"));
            Send(player, "<explore_beach>", Castaways);
            // The 2 food just bought pay the beach's 2.
            Assert.Equal(0f, Amount("resource_food"));

            // The beach's story has a choice that costs a gem: it is asked twice, and paid only on the second yes.
            Skip(player, 21);
            Choose(player, Localization.Get(30035));
            // Only the text before "{0}" is compared, since "{0}" is replaced when the dialog is
            // shown.
            Assert.Contains("description [CanvasRenderer, TextMeshProUGUI] \"" + Localization.Get(TwiceCheckView.TWICECHECK_TEXT_Generic).Split("{0}")[0], player.Execute("show TwiceCheckView"));
            // Nothing is given before the second yes.
            Assert.Equal(0f, Amount("part_gear"));
            player.Execute("call TwiceCheckView TwiceCheckView.DoCallback");
            player.Execute("tick 2");
            Assert.Equal(1f, Amount("part_gear"));
            // 99999 → 99998: the choice's one gem is paid along with the gear it gives.
            Assert.Equal(99998f, Amount("resource_gem"));

            // A tap on the map's monster toasts its line, which goes after its time.
            player.Execute("call /Game/exploreView ExploreMapView.OnMonsterClick");
            player.Execute("tick 0.5");
            // The toast shows its line upper-cased.
            Assert.Contains("\"" + Localization.Get(582).ToUpper() + "\"", player.Execute("show ToastView"));
            // Four more seconds outlast the toast.
            player.Execute("tick 4");
            Assert.DoesNotContain("ToastItem", player.Execute("show ToastView"));
        }

        [Fact]
        public void TheSteamEngineFromTheBayShortensTheWorkAndTheBottleWaitsForAnAd() => NewProcess.Run<ExploreJobsTests>(nameof(SteamEngineBody));

        public static void SteamEngineBody()
        {
            Player player = GameStart.NewGame();
            Send(player, "<explore_beach>", Castaways);
            Skip(player, 21);
            Choose(player, Localization.Get(30036));
            // A tap on the handle opens the map; a tap on the bay picks it and closes the map.
            player.Execute("click /Game/exploreView/handleView");
            player.Execute("tick 3");
            Assert.True(Game.ExploreView.IsOpen);
            Assert.StartsWith("clicked", player.Execute("click <explore_bay>"));
            player.Execute("tick 3");
            Assert.False(Game.ExploreView.IsOpen);
            // Once the bay is picked, the handle names it, upper-cased.
            Assert.Contains(Localization.Get(31057).ToUpper(), player.Execute("show /Game/exploreView/handleView/nameText"));
            // The first trip to the bay brings the steam engine and the bottle to the camp.
            Send(player, "/Game/exploreView/handleView", Castaways);
            // One second past the bay's minute.
            Skip(player, 61);
            Choose(player, Localization.Get(30068));
            Assert.Contains("steamEngine [TimeMashineView]", player.Execute("show /Game/campView"));

            // Its first start is free and lasts an hour: the bay's minute becomes 3 s.
            player.Execute("call /Game/campView/steamEngine TimeMashineView.OnClick");
            player.Execute("tick 1");
            Assert.Contains("steamEngine [SteamEnginePopupView]", player.Execute("show /Game/popupView"));
            player.Execute("call /Game/popupView/container/steamEngine SteamEnginePopupView.OnBuy");
            player.Execute("tick 1");
            // Still the new game's 50 gems, because the first start costs nothing.
            Assert.Equal(50f, Amount("resource_gem"));
            // The 60 s trip shows as 3 s, twenty times shorter, while the engine runs.
            Assert.Contains("\"3s\"", player.Execute("show /Game/exploreView/handleView"));
            Assert.Contains("popupView (inactive)", player.Execute("show /Game/popupView"));

            // The bottle's popup offers a video; with no ad the bottle's effect doesn't start.
            player.Execute("call /Game/campView/bottle RewardBottle.OnClick");
            player.Execute("tick 1");
            Assert.Contains("bottle [BottlePopupView]", player.Execute("show /Game/popupView"));
            player.Execute("call /Game/popupView/container/bottle BottlePopupView.OnClick");
            player.Execute("tick 1");
            // With no ad shown, the popup's click starts no effect.
            Assert.Null(Collection.World.BottleEffect);

            // After the hour and its cooldown the engine costs 90 gems: confirmed, the 40 missing gems send to the gem shop.
            Skip(player, 3600 + 31);
            // The engine's hour is over, so the trip shows its full minute again.
            Assert.Contains("\"1m 0s\"", player.Execute("show /Game/exploreView/handleView"));
            player.Execute("call /Game/campView/steamEngine TimeMashineView.OnClick");
            player.Execute("tick 1");
            Assert.Contains("\"90<i><b><sprite name=\"resource_gem\"></b></i>\"", player.Execute("show /Game/popupView"));
            player.Execute("call /Game/popupView/container/steamEngine SteamEnginePopupView.OnBuy");
            player.Execute("tick 1");
            // The confirmation names the 90 gems before anything is paid.
            Assert.Contains("90", player.Execute("show ConfirmationView"));
            player.Execute("call ConfirmationView ConfirmationView.OnClickOk");
            player.Execute("tick 1");
            // 90 asked and 50 held leaves 40 short, so the missing dialog opens instead of paying.
            Assert.Contains("\"" + Localization.Get(206) + "\"", player.Execute("show MissingView"));
            player.Execute("call MissingView MissingView.Purchase");
            player.Execute("tick 1");
            Assert.True(Game.ShopView.IsOpen(ShopItemType.Gem));
            // Nothing is paid, and the engine stays off until the gems are bought.
            Assert.Equal(50f, Amount("resource_gem"));
            Assert.False(Collection.World.SteamEngineGems.IsActive());
        }

        [Fact]
        public void TheRehabHealsTheDeadOverTimeOrAtOnceForGems() => NewProcess.Run<ExploreJobsTests>(nameof(RehabBody));

        public static void RehabBody()
        {
            Player player = GameStart.NewGame();
            // Robert's energy runs out: his card leaves the people and he heals in his rehab, a minute long.
            Person robert = Collection.GetObject<Person>("person_robert");
            // A change by minus the current energy leaves exactly 0.
            robert.Energy.Change(new Change { current = -robert.Energy.Current });
            // The people view is refreshed by hand after the change to the data, so its cards
            // follow before the frames run.
            Game.PeopleView.Refresh();
            player.Execute("tick 2");
            Assert.True(robert.IsHealing());
            Assert.DoesNotContain("<person_robert>", player.Execute("show /Game/peopleView"));
            Skip(player, 20);
            string rehab = player.Execute("show /Game/rehabView");
            // Of the minute, 20 s are skipped; the pattern allows 38 or 39 s left, not one exact
            // count.
            Assert.Matches("timeStatView .*\n.*\"3[89]s\"", rehab);
            // Rushing costs one gem, shown with the diamond sprite.
            Assert.Contains("\"1 <b><i><sprite name=icons_diamond></i></b>\"", rehab);

            // Healing all at once costs a gem, asked first: a no leaves him healing, a yes heals him.
            player.Execute("call /Game/rehabView/containerTransform/rushButton RushStatView.OnClick");
            player.Execute("tick 1");
            Assert.Contains("ConfirmationView [", player.Execute("show ConfirmationView"));
            player.Execute("call ConfirmationView ConfirmationView.OnClickCancel");
            player.Execute("tick 2");
            Assert.True(robert.IsHealing());
            // A no pays nothing: still 50 gems.
            Assert.Equal(50f, Amount("resource_gem"));
            player.Execute("call /Game/rehabView/containerTransform/rushButton RushStatView.OnClick");
            player.Execute("tick 1");
            player.Execute("call ConfirmationView ConfirmationView.OnClickOk");
            player.Execute("tick 3");
            // A yes pays the one gem: 50 → 49.
            Assert.Equal(49f, Amount("resource_gem"));
            Assert.False(robert.IsHealing());
            Assert.Equal(22f, robert.Energy.Current);
            Assert.Contains("<person_robert>", player.Execute("show /Game/peopleView"));
            // nobody heals: no card
            Assert.Equal("rehabView [RehabView, ScrollRect]", player.Execute("show /Game/rehabView").Trim());
        }

        [Fact]
        public void AStoryUpgradesAPersonWhoTakesOverTheWork() => NewProcess.Run<ExploreJobsTests>(nameof(UpgradeBody));

        public static void UpgradeBody()
        {
            Player player = GameStart.NewGame();
            // The fire pit, once built, tells how Robert became a chef; chosen while Robert cuts wood, the chef takes over.
            player.Execute("click <build_fire_1>");
            player.Execute("tick 0.5");
            Send(player, "<build_fire_1>", Castaways);
            Skip(player, 21);
            // Robert must be at work when the choice is made, so the chef has work to take over.
            Send(player, "<labor_lumber>", "person_robert");
            Labor lumber = Collection.GetObject<Labor>("labor_lumber");
            Person robert = Collection.GetObject<Person>("person_robert"), chef = Collection.GetObject<Person>("person_robert_chef");
            // The chef stays locked until the story's choice.
            Assert.True(chef.IsLocked());
            Choose(player, Localization.Get(32135));
            Assert.True(robert.IsLocked());
            Assert.False(chef.IsLocked());
            // The chef holds the lumber job's assignment, and Robert is out of it.
            Assert.Same(lumber.Assignment, chef.Assignment);
            Assert.Null(robert.Assignment);
            Assert.Contains(chef, lumber.Assignment.People);
            Assert.DoesNotContain(robert, lumber.Assignment.People);
        }
    }
}
