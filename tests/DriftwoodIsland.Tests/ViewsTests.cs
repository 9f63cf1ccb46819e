using System;
using System.Reflection;
using DriftwoodIsland.Data;
using DriftwoodIsland.Tutorial;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The stat rows of the location handles and the tutorial's driver.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class ViewsTests
    {
        public class StepPart : TutorialPart
        {
            public bool done;
            public int begun;

            protected override bool CheckEndCondition() => done;

            public override void Begin()
            {
                base.Begin();
                begun++;
            }
        }

        [Fact]
        public void StatsSpawnFindAndGiveBackTheirViews()
        {
            var holder = new GameObject("stats holder");
            var stats = new Stats(holder.transform as RectTransform);

            TimeStatView time = stats.Add<TimeStatView>();
            AmountStatView amount = stats.Add<AmountStatView>();

            Assert.Equal(2, stats.Count);
            Assert.Same(holder.transform, time.transform.parent);
            Assert.Same(amount, stats.Get<AmountStatView>());
            Assert.Same(time, stats.Get<TimeStatView>(0));
            Assert.Null(stats.Get<AmountStatView>(0));
            Assert.NotNull(amount.GetComponent<StatAnimator>());

            stats.Remove(0);
            Assert.Equal(1, stats.Count);
            Assert.False(time.gameObject.activeSelf);

            stats.Clear();
            Assert.Equal(0, stats.Count);
            Assert.Same(time, stats.Add<TimeStatView>());
        }

        [Fact]
        public void ATimeStatViewCountsDownAndARushEndsAtZero()
        {
            var time = new GameObject("time").AddComponent<TimeStatView>();
            time.Init();
            time.SetTime(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60));
            var text = (TMPro.TextMeshProUGUI)typeof(StatView).GetField("statText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(time);
            Assert.Equal(DisplayUtil.ToString(TimeSpan.FromSeconds(10)), text.text);

            Engine.Run(3.05f);
            Assert.Equal(DisplayUtil.ToString(TimeSpan.FromSeconds(7)), text.text);

            bool ended = false;
            time.RushEnd += () => ended = true;
            time.Rush();
            Assert.True(time.Rushing);
            Engine.Run(1.2f);
            Assert.False(time.Rushing);
            Assert.True(ended);
            Assert.Equal(DisplayUtil.ToString(TimeSpan.Zero), text.text);
        }

        [Fact]
        public void TheTutorialRunsItsStepsInOrderAndThenOpensEverything()
        {
            var root = new GameObject("Tutorial");
            StepPart first = AddStep(root, TutorialAction.OPEN, "shop");
            StepPart second = AddStep(root, TutorialAction.SELECT, "forage_beach");
            var tutorial = root.AddComponent<TutorialView>();
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, second.tutorialListId);

            // The game object stays inactive: only its tutorial is needed, not its views.
            var gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            var game = gameObject.AddComponent<Game>();
            FieldInfo instance = typeof(Game).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            instance.SetValue(null, game);
            typeof(Game).GetField("tutorialView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, tutorial);
            Assert.NotNull(Collection.Instance);
            Collection.GameData = new GameData();
            Collection.Tutorial.Enabled = true;
            Collection.Tutorial.Index = 0;
            int updates = 0;
            tutorial.OnTutorialUpdate.AddListener(() => updates++);

            Assert.True(game.IsTutorialActive);
            Assert.True(game.TutorialCanOpen("shop"));
            Assert.False(game.TutorialCanOpen("people"));

            tutorial.Process();
            tutorial.Process();
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(1, first.begun);
            Assert.Equal(0, Collection.Tutorial.Index);

            first.done = true;
            tutorial.Process();
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, Collection.Tutorial.Index);
            Assert.True(game.TutorialCanSelect("forage_beach"));
            Assert.False(game.TutorialCanOpen("shop"));

            tutorial.Process();
            second.done = true;
            tutorial.Process();
            tutorial.Process();
            Assert.Equal(1, second.begun);
            Assert.False(Collection.Tutorial.Enabled);
            Assert.False(game.IsTutorialActive);
            Assert.True(game.TutorialCanOpen("people"));
            Assert.True(tutorial.CanUse("rush"));
            Assert.True(updates >= 4);

            Collection.Tutorial.Enabled = true;
            Collection.Tutorial.Index = 0;
            first.done = false;
            tutorial.Process();
            tutorial.Cancel();
            Assert.False(Collection.Tutorial.Enabled);
            Assert.Equal(2, Collection.Tutorial.Index);
            Assert.False(first.gameObject.activeSelf);

            instance.SetValue(null, null);
        }

        private static StepPart AddStep(GameObject root, TutorialAction action, string id)
        {
            var go = new GameObject(id);
            go.transform.SetParent(root.transform);
            StepPart part = go.AddComponent<StepPart>();
            part.tutorialAction = action;
            part.tutorialActionId = id;
            return part;
        }
    }
}
