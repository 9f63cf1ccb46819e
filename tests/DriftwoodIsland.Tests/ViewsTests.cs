using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The stat rows of the location handles.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class ViewsTests
    {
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
            // Index 0 holds a TimeStatView, so asking for an AmountStatView there gives null
            // rather than a cast error.
            Assert.Null(stats.Get<AmountStatView>(0));
            Assert.NotNull(amount.GetComponent<StatAnimator>());

            stats.Remove(0);
            Assert.Equal(1, stats.Count);
            Assert.False(time.gameObject.activeSelf);

            stats.Clear();
            Assert.Equal(0, stats.Count);
            // After Clear, Add hands back the same TimeStatView instance, so cleared views are
            // reused instead of spawned again.
            Assert.Same(time, stats.Add<TimeStatView>());
        }

        [Fact]
        public void ATimeStatViewCountsDownAndARushEndsAtZero()
        {
            var time = new GameObject("time").AddComponent<TimeStatView>();
            time.Init();
            // statText is a private field on the StatView base type, so reflection is needed to
            // read the shown text.
            var text = (TMPro.TextMeshProUGUI)typeof(StatView).GetField("statText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(time);
            // an idle location's whole duration stands still
            time.SetTime(TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
            Engine.Run(2.05f);
            Assert.Equal(DisplayUtil.ToString(TimeSpan.FromSeconds(60)), text.text);

            time.SetTime(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60));
            Assert.Equal(DisplayUtil.ToString(TimeSpan.FromSeconds(10)), text.text);
            Engine.Run(3.05f);
            // With 3.05 seconds run, the text equals the formatted 7 seconds, which is 10 minus 3.
            Assert.Equal(DisplayUtil.ToString(TimeSpan.FromSeconds(7)), text.text);

            bool ended = false;
            time.RushEnd += () => ended = true;
            time.Rush();
            Assert.True(time.Rushing);
            // A rush from 7 seconds finishes within 1.2 seconds. It then clears Rushing, raises
            // RushEnd and shows zero.
            Engine.Run(1.2f);
            Assert.False(time.Rushing);
            Assert.True(ended);
            Assert.Equal(DisplayUtil.ToString(TimeSpan.Zero), text.text);
        }
    }
}
