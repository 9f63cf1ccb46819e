using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorneVo;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The tutorial, localization, settings, social and backend, share and debug tool jobs.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class MiscJobsTests
    {
        // A resource's amount as its view shows it.
        private static string Shown(Player player, string resource) =>
            Regex.Match(player.Execute("show /Game/resourcesView"), "<" + resource + ">\\]\\s*\\n\\s*statText[^\"]*\"([^\"]*)\"").Groups[1].Value;

        // The object of that name (active or not) that holds a T.
        private static T Find<T>(string name) where T : Component
        {
            Stack<Transform> open = new Stack<Transform>();
            foreach (GameObject root in UnityEngine.StandIn.Engine.Roots()) open.Push(root.transform);
            while (open.Count > 0)
            {
                Transform t = open.Pop();
                if (t.name == name && t.GetComponent<T>() != null) return t.GetComponent<T>();
                for (int i = 0; i < t.childCount; i++) open.Push(t.GetChild(i));
            }
            return null;
        }

        [Fact]
        public void Tutorial() => NewProcess.Run<MiscJobsTests>(nameof(TutorialBody));

        public static void TutorialBody()
        {
            Player player = GameStart.NewGame(playTutorial: true);
            Game game = Game.Instance;

            // The first step: only the forage dial opens, only the driftwood can be picked; its message names the dial.
            Assert.True(game.IsTutorialActive);
            Assert.Contains(Localization.Get(141), player.Execute("show /Game/tutorialView/SelectForageTutorialPart"));
            Assert.False(game.TutorialCanOpen("shop"));
            Assert.True(game.TutorialCanOpen("forage"));
            Assert.False(game.TutorialCanSelect("forage_potions"));
            Assert.True(game.TutorialMustSelectInGroup("forage"));

            // Picking the driftwood ends it; the beach is already picked on the map, so the deploy step follows.
            player.Execute("click <forage_driftwood>");
            player.Execute("tick 1");
            Assert.Equal(2, Collection.Tutorial.Index);
            Assert.Contains(Localization.Get(160), player.Execute("show /Game/tutorialView"));

            // Each castaway goes where his best skill lies: Robert (a forager) bounces off the beach.
            player.Execute("drag <person_robert> <explore_beach>");
            player.Execute("tick 0.5");
            Person robert = Collection.GetObject<Person>("person_robert");
            Assert.Null(robert.Assignment);
            foreach (string move in new[] { "drag <person_robert> <forage_driftwood>", "drag <person_eve> <explore_beach>", "drag <person_adam> <explore_beach>" })
            {
                player.Execute(move);
                player.Execute("tick 0.5");
            }
            Assert.Same(Collection.GetObject<Forage>("forage_driftwood"), robert.Assignment.Location);
            Assert.Same(Collection.GetObject<Explore>("explore_beach"), Collection.GetObject<Person>("person_eve").Assignment.Location);

            // The driftwood comes in while the beach is explored: only the rush may be used, and it ends the exploration.
            CoreJobsTests.Skip(player, 15);
            Assert.Equal("24", Shown(player, "resource_wood"));
            Assert.Contains(Localization.Get(169), player.Execute("show /Game/tutorialView/RushTutorialPart"));
            Assert.True(Game.Tutorial.CanUse("rush"));
            Assert.False(game.TutorialCanDeploy(null, robert));
            player.Execute("call /Game/exploreView/handleView/rushButton RushStatView.OnClick");
            CoreJobsTests.Confirm(player, "1");
            player.Execute("tick 3");
            Explore beach = Collection.GetObject<Explore>("explore_beach");
            Assert.True(beach.IsSearch());

            // The search of the beach (a card thrown at the shelter comes back); the beach first tells its stories.
            CoreJobsTests.Send(player, Game.PeopleView.CurrentModel.Id, "build_shelter_1");
            Assert.Null(Game.PeopleView.CurrentModel.Assignment);
            CoreJobsTests.SendAll(player, "explore_beach");
            foreach (int choice in new[] { 30026, 30028, 30036 }) CoreJobsTests.Choose(player, Localization.Get(choice));
            CoreJobsTests.SendAll(player, "explore_beach");
            Assert.True(beach.IsBusyWorking());

            // The shelter, two rounds of the three; then the driftwood, round after round until it is full.
            Build shelter = Collection.GetObject<Build>("build_shelter_1");
            Assert.Contains(Localization.Get(163), player.Execute("show /Game/tutorialView"));
            CoreJobsTests.Skip(player, 31);
            CoreJobsTests.Send(player, Game.PeopleView.CurrentModel.Id, "explore_beach");
            Assert.Null(Game.PeopleView.CurrentModel.Assignment);
            while (!shelter.Amount.IsFull())
            {
                CoreJobsTests.SendAll(player, "build_shelter_1");
                CoreJobsTests.Skip(player, 31);
            }
            Forage driftwood = Collection.GetObject<Forage>("forage_driftwood");
            Assert.Contains(Localization.Get(343), player.Execute("show /Game/tutorialView"));
            Assert.False(game.TutorialCanSelect("forage_potions"));
            while (!driftwood.Amount.IsFull())
            {
                CoreJobsTests.SendAll(player, "forage_driftwood");
                CoreJobsTests.Skip(player, 11);
            }

            // The popup lets nothing be done but cycle the cards; its button wears out Eve, brought on top, who goes to the
            // rehab. While the worn-out step runs, anything but the people's, the settings' and the shop's views may be opened.
            Person eve = Collection.GetObject<Person>("person_eve");
            Assert.Contains(Localization.Get(160), player.Execute("show /Game/tutorialView/TutorialPopup"));
            Assert.False(game.TutorialCanOpen("forage") || game.TutorialCanDeploy(null, eve));
            player.Execute("click /Game/peopleView/groupControls/right");
            player.Execute("tick 0.5");
            Assert.NotSame(eve, Game.PeopleView.CurrentModel);
            player.Execute("click /Game/tutorialView/TutorialPopup/button");
            player.Execute("tick 0.01");
            Assert.True(game.TutorialCanOpen("build") && game.TutorialCanDeploy(null, robert));
            Assert.False(game.TutorialCanOpen("people"));
            player.Execute("tick 1");
            Assert.True(eve.IsHealing());

            // Oliver, the castaway that the people's tab offers during the tutorial, is bought; the shop's button is
            // still refused. Then the rehab is seen there, and closing the shop ends the tutorial.
            Assert.False(game.TutorialCanOpen("shop"));
            player.Execute("call /PeopleButton PeopleButton.OnClick");
            player.Execute("tick 1");
            Assert.DoesNotContain("person_shop_item_hank", player.Execute("show /Game/shopView"));
            Assert.Contains(Localization.Get(541), player.Execute("show /Game/tutorialView/BuyPersonPart"));
            player.Execute("call person_shop_item_oliver_ PersonShopItemView.OnBuyClick");
            player.Execute("call /TwiceCheckView TwiceCheckView.DoCallback");
            player.Execute("tick 1");
            Assert.False(Collection.GetObject<Person>("person_oliver").IsLocked());
            Assert.Contains(Localization.Get(162), player.Execute("show /Game/tutorialView/OpenRehabTutorialPart"));
            Assert.True(game.IsTutorialActive);
            player.Execute("call /Game/shopView ShopView.OnBackButton");
            player.Execute("tick 1");
            Assert.False(game.IsTutorialActive);
            Assert.True(game.TutorialCanOpen("shop"));
        }

        [Fact]
        public void LocalizedTexts() => NewProcess.Run<MiscJobsTests>(nameof(LocalizationBody));

        public static void LocalizationBody()
        {
            Player player = GameStart.NewGame();

            // The start loads the shipped texts; this build speaks the locale's Chinese.
            Assert.Equal("zh", Localization.currentCode);
            Assert.Equal("采集", Localization.Get(141));
            Assert.Equal("文本缺失 99999", Localization.Get(99999));

            // The language dialog offers the device's language and English; English is kept as the choice, but the
            // texts stay Chinese, the only language this build lets in.
            player.Execute("call /LanguageView LanguageView.ShowDelayed 0");
            player.Execute("tick 1");
            string shown = player.Execute("show /LanguageView");
            Assert.Matches("title \\[[^\\]]*Localize\\] \"语言\"", shown);
            Assert.Contains("\"English\"", shown);
            player.Execute("call " + Regex.Match(shown, @"(LanguageItem\d+) \[LanguageItem\]\s*\n\s*text[^\n]*English").Groups[1].Value + " LanguageItem.OnClick");
            player.Execute("tick 1");
            Assert.Equal("en", PlayerPrefs.GetString("language"));
            Assert.Equal("zh", Localization.currentCode);
            Assert.Contains("(inactive)", player.Execute("show /LanguageView"));
            player.Execute("call /SettingsButton SettingsButton.OnClick");
            player.Execute("tick 1");
            Assert.Contains("\"声音开\"", player.Execute("show settingsView/soundToggle"));
        }

        [Fact]
        public void Settings() => NewProcess.Run<MiscJobsTests>(nameof(SettingsBody));

        public static void SettingsBody()
        {
            Player player = GameStart.NewGame();
            player.Execute("call /SettingsButton SettingsButton.OnClick");
            player.Execute("tick 1");
            Assert.True(Find<SettingsView>("settingsView").IsVisible);

            // Sound and notifications switch off, and the choice is kept.
            player.Execute("click settingsView/soundToggle");
            player.Execute("click settingsView/notificationToggle");
            Assert.Contains("\"声音关\"", player.Execute("show settingsView/soundToggle"));
            Assert.Equal(0f, AudioListener.volume);
            Assert.Equal(0, PlayerPrefs.GetInt("sound_toggle", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("notifications_toggle", 1));

            // The account: the upload asks first, then saves the game for the cloud (nobody is signed in to take it).
            player.Execute("call settingsView SettingsView.OnUploadClick");
            player.Execute("tick 1");
            Assert.Contains("上传存档", player.Execute("show /RecoveryView"));
            player.Execute("call settingsView SettingsView.Uploading");
            Assert.True(File.Exists(Collection.SaveLoad.GetSaveGamePath("random.tmp")));

            // The save games' XML update reaches no server: it stays pending and the cookbook is left as it is.
            player.Execute("call /SaveGameManager SaveGameManager.Show");
            player.Execute("call /SaveGameManager SaveGameManager.UpdateXML");
            player.Execute("tick 1");
            Assert.Contains("\"UPDATING...\"", player.Execute("show /SaveGameManager"));
            Assert.False(Find<Button>("updateXMLButton").interactable);
        }

        [Fact]
        public void SocialAndBackend() => NewProcess.Run<MiscJobsTests>(nameof(SocialAndBackendBody));

        public static void SocialAndBackendBody()
        {
            Player player = GameStart.NewGame();

            // PlayFab's sign-in fails on the closed network: no account, so no gifts are fetched.
            Assert.Contains("Error logging in player with custom ID:", GameStart.Log);
            Assert.False(SocialManager.GetConnection<PlayfabConnection>().IsConnected);
            Assert.True(string.IsNullOrEmpty(Game.Instance.PlayfabId));
            Assert.Empty(SocialManager.GetFriends());

            // Talrorix's server time can't be had: the device's clock is taken, and no server is asked again.
            Assert.True(Hourglass.IsChecked);
            Assert.False(Hourglass.IsEnforced);
            Assert.False(Hourglass.CanCheck);
        }

        [Fact]
        public void Share() => NewProcess.Run<MiscJobsTests>(nameof(ShareBody));

        public static void ShareBody()
        {
            Player player = GameStart.NewGame();

            // The share button opens its panel, with the share choices over their shade, and closes it again.
            ShareView share = Find<ShareView>("ShareView");
            player.Execute("call /ShareView ShareView.set_NavigationActive true");
            player.Execute("click /ShareView/navButton");
            player.Execute("tick 1");
            Assert.True(share.NavigationToggle);
            Assert.Equal(1f, Find<Image>("shadow").color.a);
            player.Execute("click /ShareView/navButton");
            Assert.False(share.NavigationToggle);

            // A snapshot with its frame, shown in the preview.
            ShareSnapshotData snapshot = null;
            Find<ShareSnapshot>("ShareSnapshot").Snapshot(100, 50, data => snapshot = data);
            player.Execute("tick 0.1");
            Assert.Equal(208, snapshot.texture.width);
            Assert.Equal(402, snapshot.texture.height);
            Assert.Equal(new Rect(52, 300, 100, 50), snapshot.preview);
            Find<SharePreview>("SharePreview").ShowSnapshot(snapshot.texture);
            player.Execute("tick 1");
            Assert.Same(snapshot.texture, Find<RawImage>("snapshotImage").texture);
            Assert.Equal(1f, Find<CanvasGroup>("snapshotCanvasGroup").alpha);
        }

        [Fact]
        public void DebugTools() => NewProcess.Run<MiscJobsTests>(nameof(DebugToolsBody));

        public static void DebugToolsBody()
        {
            Player player = GameStart.NewGame();

            // The time skip moves the game's clock by the slider's share of an hour, and keeps the skip.
            player.Execute("call /TimeSkip/slider Slider.set_value 1");
            player.Execute("call /TimeSkip TimeSkip.SkipHour");
            player.Execute("tick 0.1");
            Assert.Contains("days:0\\n<#2F98E3FF>hours:1\\n", player.Execute("show /TimeSkip"));
            Assert.Equal(3600, PlayerPrefs.GetInt("timeOffsetKey"));

            // The resource tester fills a resource to its max and empties all; god mode adds 100 to each.
            player.Execute("call /ResourceTester ResourceTester.Fill resource_wood");
            player.Execute("tick 3");
            Assert.Equal("200", Shown(player, "resource_wood"));
            player.Execute("call /ResourceTester ResourceTester.EmptyAll");
            player.Execute("call /Sandbox Sandbox.GodMode");
            player.Execute("tick 3");
            Assert.Equal("100", Shown(player, "resource_gem"));

            // The story tester sends the first person to the location named and finishes the work at once.
            Find<InputField>("locationInputField").text = "explore_beach";
            player.Execute("click /StoryTester/startButton");
            player.Execute("tick 1");
            Assert.False(Collection.GetObject<Explore>("explore_beach").Discover.Amount.IsEmpty());

            // The enemy generator, switched on, lists an enemy for each level and tier.
            Assert.DoesNotContain(GameStart.Log, line => line.StartsWith("level "));
            player.Execute("call /GenerateEnemy GameObject.SetActive true");
            player.Execute("tick 0.1");
            Assert.Equal(900, GameStart.Log.Count(line => line.StartsWith("level ")));
            Dictionary<EnemyStats, float> enemy = Find<GenerateEnemy>("GenerateEnemy").MakeEnemy(300, 3);
            Assert.True(enemy[EnemyStats.FIGHT] > 0f && enemy[EnemyStats.HP] > 0f);

            // The event debug panel, switched on, works on the scene's live events.
            player.Execute("call /EventDebug GameObject.SetActive true");
            player.Execute("tick 0.1");
            Assert.Same(Find<LiveEventDispatcher>("LiveEventDispatcher"), LiveEventDispatcher.instance);
        }
    }
}
