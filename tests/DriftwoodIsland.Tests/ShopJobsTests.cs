using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DorneVo;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using UnityEngine;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The shop (gems for real money, resources, people and toys for gems), the card packs, the value packs and offers,
    /// the daily reward and the rewarded video, each from a new game through the player; the store, the ad network and
    /// PlayFab answer as an unpaid store and a closed network do.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class ShopJobsTests
    {
        /// <summary>
        /// Called only from the bodies run by NewProcess, so it reads that load's Collection.
        /// </summary>
        private static float Amount(string id) => Collection.GetObject<Item>(id).Amount.Current;

        private static bool Active(Player player, string path)
        {
            string shown = player.Execute("show " + path);
            // A wrong path fails here instead of reading as inactive.
            Assert.DoesNotContain("no object at", shown);
            // Only the first line is the object's own; the lines below it are its children, whose
            // "(inactive)" must not count.
            return !shown.Split('\n')[0].Contains("(inactive)");
        }

        // Confirms the "are you sure" dialog that a purchase for gems opens (its buy button, which closes it).
        private static void Confirm(Player player)
        {
            // The exact answer proves the click hit the button.
            Assert.Equal("clicked /TwiceCheckView/ButtonDoBuy", player.Execute("click TwiceCheckView/ButtonDoBuy"));
            player.Execute("tick 1");
            // The dialog closing shows that the buy went through.
            Assert.False(Active(player, "TwiceCheckView"));
        }

        // Buys the gem shop's third tier for real money (the store answers paid only when this test marked it so). The
        // gem button takes a tap once a second by the clock.
        private static void BuyGems(Player player, bool paid)
        {
            player.Execute("call /ShopButton ShopButton.OnClick");
            // Marked before the tap, so the purchase that tap starts is the one answered paid.
            if (paid) PurchaseManager.MarkNextPurchasePaidForTest("gems.third");
            // The one-tap-a-second limit follows the real clock, not the ticks, so a real wait of
            // more than a second comes first.
            Thread.Sleep(1100);
            Assert.Equal("called GemShopItemView.OnBuyClick", player.Execute("call gem_shop_item_3_gems.third GemShopItemView.OnBuyClick"));
            player.Execute("tick 1");
        }

        [Fact]
        public void AGemPackBoughtWithRealMoneyStaysUnpaidAndTheGemsAreUnchanged() => NewProcess.Run<ShopJobsTests>(nameof(GemsBody));

        public static void GemsBody()
        {
            Player player = GameStart.NewGame();
            player.Execute("call /ShopButton ShopButton.OnClick");
            string gems = player.Execute("show /Game/shopView/gemCategory");
            Assert.Contains("\"30 元\"", gems);
            Assert.Contains("\"1400 <i><b><sprite name=\"icons_diamond\"></i></b>\"", gems);
            // The first tier is not offered in the gem category.
            Assert.DoesNotContain("gem_shop_item_1", gems);

            BuyGems(player, false);
            // Unpaid, the gems stay at the new game's 50.
            Assert.Equal(50f, Amount("resource_gem"));

            // Only when the store answers paid (the test's own mark) does the pack give its gems.
            BuyGems(player, true);
            // 50 + 1400 = 1450.
            Assert.Equal(1450f, Amount("resource_gem"));
        }

        [Fact]
        public void TheShopTabsSellResourcesPeopleAndToysForGems() => NewProcess.Run<ShopJobsTests>(nameof(ShopBody));

        public static void ShopBody()
        {
            Player player = GameStart.NewGame();
            // Tapping the resources view opens the shop at its resources tab.
            player.Execute("call /Game/resourcesView ResourceListView.OnClick");
            string resources = player.Execute("show /Game/shopView/resourceCategory");
            Assert.Contains("\"12<i><b><sprite name=\"resource_gem\"></i></b>\"", resources);
            Assert.Contains("\"40 <i><b><sprite name=\"resource_wood\"></i></b>\"", resources);

            // A fifth of the wood's store for 12 gems, once the player confirms.
            player.Execute("call resource_shop_item_wood_ ResourceShopItemView.OnBuyClick");
            Confirm(player);
            // 50 − 12 = 38 gems and 20 + 40 = 60 wood.
            Assert.Equal(38f, Amount("resource_gem"));
            Assert.Equal(60f, Amount("resource_wood"));

            // The people's tab replaces the resources' one.
            player.Execute("click /Game/shopView/toggleGroup/personTab/toggle");
            // Active also asserts that the path exists, so the tab is there but hidden.
            Assert.False(Active(player, "/Game/shopView/resourceCategory"));
            Assert.Contains("\"490<i><sprite name=\"resource_gem\"></i>\"", player.Execute("show /Game/shopView/personCategory/peopleContainer"));

            // The toy costs 20 gems and joins; the stone's 20 gems are then 2 short, Hank's 490 gems 472: nothing is
            // paid and the missing view offers the gems.
            player.Execute("call toy_shop_item_teddy_ ToyShopItemView.OnBuyClick");
            player.Execute("tick 1");
            Assert.False(Collection.GetObject<Person>("person_teddy").IsLocked());
            // 38 − 20 = 18.
            Assert.Equal(18f, Amount("resource_gem"));
            player.Execute("call resource_shop_item_stone_ ResourceShopItemView.OnBuyClick");
            // This purchase opens the missing view straight away, with no dialog.
            Assert.Contains("\"2\"", player.Execute("show MissingView/itemsContainter"));
            player.Execute("call person_shop_item_hank_ PersonShopItemView.OnBuyClick");
            Assert.Contains("\"" + Localization.Get(TwiceCheckView.TWICECHECK_TEXT_People) + "\"", player.Execute("show TwiceCheckView"));
            // The dialog must not show this text in place of the localized one.
            Assert.DoesNotContain("文本缺失", player.Execute("show TwiceCheckView"));
            Confirm(player);
            // Confirming without enough gems changes nothing: Hank stays locked and the gems stay
            // at 18.
            Assert.True(Collection.GetObject<Person>("person_hank").IsLocked());
            Assert.Equal(18f, Amount("resource_gem"));
            Assert.Contains("\"472\"", player.Execute("show MissingView/itemsContainter"));

            // A part's popup tells what it is; the shop doesn't sell parts, so it has no buy button.
            Collection.GetObject<Part>("part_rope").ShowInfo();
            Assert.Contains("\"" + Localization.Get(31011) + "\"", player.Execute("show /Game/popupView"));
            Assert.False(Active(player, "part_rope/buyButton"));
        }

        [Fact]
        public void TheCardPackSellsEssenceAndBirdsForGems() => NewProcess.Run<ShopJobsTests>(nameof(CardPackBody));

        public static void CardPackBody()
        {
            Player player = GameStart.NewGame();
            BuyGems(player, true);
            // Counted before the pack, so the birds that join are the difference.
            int people = Collection.GetGroup<Person>("person").Count;
            // The garden's essence unlock shows the essence people; one the player can't afford opens the card pack.
            Collection.World.UseEssence = true;
            Game.ShopView.Refresh();
            player.Execute("call /PeopleButton PeopleButton.OnClick");
            player.Execute("call essence_shop_item_lucy_ EssenceShopItemView.OnBuyClick");
            Assert.Contains("\"600<i><b><sprite name=\"resource_gem\"></b></i>\"", player.Execute("show CardPackView"));

            // The reveal runs first, and two seconds let it finish before the buy.
            player.Execute("call CardPackView CardPackView.OnRevealClick");
            player.Execute("tick 2");
            player.Execute("call CardPackView CardPackView.OnBuyClick");
            Confirm(player);
            // 50 + 1400 − 600 = 850.
            Assert.Equal(850f, Amount("resource_gem"));
            // Three cards: each a bird that joins or essence.
            int birds = Collection.GetGroup<Person>("person").Count - people;
            // The cards are random, so only the range is fixed.
            Assert.InRange(birds, 0, 3);
            // Essence is above zero exactly when fewer than three cards were birds.
            Assert.Equal(birds < 3, Amount("resource_essence") > 0f);
        }

        [Fact]
        public void TheChristmasCardPackSellsSocksForGems() => NewProcess.Run<ShopJobsTests>(nameof(SocksBody));

        public static void SocksBody()
        {
            Player player = GameStart.NewGame();
            // Gems are bought first so the 290-gem pack can be afforded.
            BuyGems(player, true);
            // Shown as the Christmas reward view's buy-pack button shows it.
            player.Execute("call CardPackXmasView CardPackXmasView.Show");
            Assert.Contains("\"290<i><b><sprite name=\"resource_gem\"></b></i>\"", player.Execute("show CardPackXmasView"));

            player.Execute("call CardPackXmasView CardPackXmasView.OnBuyClick");
            player.Execute("tick 2");
            // 1450 − 290 = 1160.
            Assert.Equal(1160f, Amount("resource_gem"));
            string panel = player.Execute("show CardPackXmasView/panel");
            // The sock amounts are random, so only their bounds are checked.
            Assert.InRange(Amount("part_normal_sock"), 50f, 600f);
            Assert.InRange(Amount("part_golden_sock"), 1f, 7f);
            // The panel must show the same amounts that were added.
            Assert.Contains("\"" + Amount("part_normal_sock") + "\"", panel);
            Assert.Contains("\"" + Amount("part_golden_sock") + "\"", panel);
        }

        [Fact]
        public void AValuePackStaysUnpaidUntilTheStoreAnswersPaid() => NewProcess.Run<ShopJobsTests>(nameof(ValuePackBody));

        public static void ValuePackBody()
        {
            Player player = GameStart.NewGame();
            // The buyer packs come once the bay is explored; the debug tools bring them at once.
            player.Execute("call /Sandbox Sandbox.UseNewBuyerPack");
            player.Execute("tick 2");
            player.Execute("call ValuePackManager/button ValuePackButton.OnClick");
            player.Execute("tick 1");
            string offer = player.Execute("show ValuePackManager/offerView/standardView");
            Assert.Contains("\"" + Localization.Get(31046) + " 礼包\"", offer);
            Assert.Contains("\"300\"", offer);
            Assert.Contains("\"2d 23h\"", offer);

            // Its more-info view shows the pack's content.
            player.Execute("call ValuePackManager/offerView/standardView StandardOfferItemView.OnMoreInfo");
            Assert.Contains("\"300\"", player.Execute("show ValuePackManager/packView/_container"));

            // The store answers unpaid: nothing is given and the pack is still offered.
            player.Execute("call ValuePackManager/offerView/standardView StandardOfferItemView.OnBuyClick");
            player.Execute("tick 1");
            // Unpaid: the gems stay at 50 and Teddy stays locked.
            Assert.Equal(50f, Amount("resource_gem"));
            Assert.True(Collection.GetObject<Person>("person_teddy").IsLocked());
            Assert.Contains("\"" + Localization.Get(31046) + " 礼包\"", player.Execute("show ValuePackManager/offerView/standardView"));

            // Paid (the test's own mark): its gems and Teddy are given, and the next pack is offered.
            PurchaseManager.MarkNextPurchasePaidForTest("valuepack.eighth.discount");
            player.Execute("call ValuePackManager/offerView/standardView StandardOfferItemView.OnBuyClick");
            player.Execute("tick 1");
            // 50 + 300 = 350.
            Assert.Equal(350f, Amount("resource_gem"));
            Assert.False(Collection.GetObject<Person>("person_teddy").IsLocked());
            // The next pack's name replaces the bought one's.
            Assert.Contains("\"" + Localization.Get(31040) + " 礼包\"", player.Execute("show ValuePackManager/offerView/standardView"));
        }

        [Fact]
        public void TheDailyRewardWaitsForTheNetworkAndGivesOneRewardADay() => NewProcess.Run<ShopJobsTests>(nameof(DailyRewardBody));

        public static void DailyRewardBody()
        {
            Player player = GameStart.NewGame();
            // The buyer packs come once the bay is explored; the debug tools bring them at once.
            player.Execute("call /Sandbox Sandbox.UseNewBuyerPack");
            player.Execute("tick 2");
            player.Execute("call ValuePackManager/button ValuePackButton.OnClick");
            player.Execute("tick 1");
            // Offline the offer shows the first day's common reward but no collect button (go online instead).
            string daily = player.Execute("show ValuePackManager/offerView/dailyRewardView");
            Assert.Contains("\"第1天\"", daily);
            Assert.Contains("\"普通\"", daily);
            Assert.False(Active(player, "dailyRewardView/collectButton"));
            Assert.True(Active(player, "dailyRewardView/goOnline"));

            // Online (the title server's folder is the player's network): the server's day is collected once, from the
            // content that stands in for the title data's, and the offer, opened again, can be bought.
            string server = Path.Combine(player.DataFolder, "server");
            Directory.CreateDirectory(server);
            // Invariant culture keeps the date's format independent of the machine running the
            // tests.
            File.WriteAllText(Path.Combine(server, "GetServerTime.ashx"), System.DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            // dailyRewardData is a JSON string nested inside JSON, so its inner quotes are escaped
            // twice: once for C# and once for the outer JSON.
            File.WriteAllText(Path.Combine(server, "GetTitleData.ashx"), "{\"dailyRewardData\":\"{\\\"timestamp\\\":100}\"}");
            // Seven seconds give the game time to reach the server and read both files.
            player.Execute("tick 7");
            player.Execute("call ValuePackManager/button ValuePackButton.OnClick");
            player.Execute("tick 1");
            Assert.True(Active(player, "dailyRewardView/collectButton"));
            Assert.False(Active(player, "dailyRewardView/goOnline"));
            Assert.True(Active(player, "standardView/buyButton"));
            // All stores are summed because the reward's resource is chosen by the content; any
            // gain raises the sum.
            float stores = Collection.GetGroup<Resource>("resource").Sum(r => r.Amount.Current);
            player.Execute("call ValuePackManager/offerView/dailyRewardView DailyRewardItemView.OnCollectClick");
            // The collected reward is added a few seconds later, so the check waits for it.
            player.Execute("tick 4");
            Assert.True(Collection.GetGroup<Resource>("resource").Sum(r => r.Amount.Current) > stores);
            Assert.Contains("\"第2天\"", player.Execute("show ValuePackManager/offerView/dailyRewardView"));
            Assert.False(Active(player, "dailyRewardView/collectButton"));

            // The rules, with the days as the server numbers them: one reward a day, the packs in the content's order, a
            // missed day starts again from the first.
            DailyRewardContent content = new DailyRewardContent();
            // Chance 100 makes each pack certain, so the amounts are known: 5 on the first day and
            // 10 on the second.
            JsonUtility.FromJsonOverwrite("{\"Order\":\"012\",\"Rewards\":[{\"Gem\":{\"Chance\":100,\"Amount\":5}},{\"Gem\":{\"Chance\":100,\"Amount\":10}},{\"Gem\":{\"Chance\":100,\"Amount\":20}}]}", content);
            DailyRewardInfo info = new DailyRewardInfo();
            DailyReward reward = new DailyReward();
            // The timestamp is the server's day number. The same info object goes to every Load,
            // so the state carries from day to day.
            reward.Load(content, info, new DailyRewardData { timestamp = 100 });
            Assert.Equal(DailyRewardType.Common, reward.State.currentReward);
            ItemModifier first = reward.Collect();
            Assert.Equal(5f, first.Current);
            Assert.True(reward.State.isCollected);
            // A second collect on the same day gives nothing.
            Assert.Null(reward.Collect());
            float before = first.Item.Amount.Current;
            // Collect only returns the modifier; DelayedCollect is what adds it to the item.
            reward.DelayedCollect();
            Assert.Equal(before + first.Current, first.Item.Amount.Current);
            // 101 is the day after 100, so the streak goes on to the second pack.
            reward.Load(content, info, new DailyRewardData { timestamp = 101 });
            Assert.Equal(1, reward.State.days);
            Assert.Equal(DailyRewardType.Rare, reward.State.currentReward);
            Assert.Equal(10f, reward.Collect().Current);
            // 103 skips day 102, so the streak starts again from day 0.
            reward.Load(content, info, new DailyRewardData { timestamp = 103 });
            Assert.Equal(0, reward.State.days);
            Assert.Equal(DailyRewardType.Common, reward.State.currentReward);
        }

        [Fact]
        public void ARewardedVideoThatIsNotReadyGivesNoReward() => NewProcess.Run<ShopJobsTests>(nameof(RewardedVideoBody));

        public static void RewardedVideoBody()
        {
            Player player = GameStart.NewGame();
            // The story's world gain that brings the reward box to the camp.
            Gain.Parse("<gain><world usePackage=\"true\"/></gain>", null);
            player.Execute("tick 3");
            Assert.True(Active(player, "/Game/campView/package/button"));

            player.Execute("call /Game/campView/package RewardButton.OnClick");
            player.Execute("tick 2");
            // The ad is never ready, so the box closes and gives nothing.
            Assert.False(YomobManager.Instance.isAdReady);
            // The gems stay at the new game's 50.
            Assert.Equal(50f, Amount("resource_gem"));
            Assert.False(Active(player, "/Game/campView/package/button"));
            Assert.False(Active(player, "/Game/campView/package/rewardView"));
        }

        [Fact]
        public void AFailedPlayFabLoginLeavesTheGamePlayingOffline() => NewProcess.Run<ShopJobsTests>(nameof(PlayFabBody));

        public static void PlayFabBody()
        {
            Player player = GameStart.NewGame();
            // The login fails while the game starts, and this line is its only trace.
            Assert.Contains("Error logging in player with custom ID:", GameStart.Log);
            Assert.False(Object.FindObjectOfType<PlayfabConnection>().IsLoggedIn);
            Assert.True(string.IsNullOrEmpty(Game.Instance.PlayfabId));
            // Server time is not enforced, so the game's clock is the device's.
            Assert.False(Hourglass.IsEnforced);

            // The game goes on offline on the device's clock: the shop sells wood for gems.
            player.Execute("call /Game/resourcesView ResourceListView.OnClick");
            player.Execute("call resource_shop_item_wood_ ResourceShopItemView.OnBuyClick");
            Confirm(player);
            // 20 + 40 = 60 wood.
            Assert.Equal(60f, Amount("resource_wood"));
            Assert.True(Game.IsReady);
        }
    }
}
