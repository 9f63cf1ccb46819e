/*
 * Checks the game's start as the player runs it, two ways. One test runs a body in a fresh load
 * through NewProcess.Run and GameStart.NewGame, then reads the start log and the people and
 * resources views from the player's "show" output. The other starts Player.dll twice as real
 * processes on the same data folder, so the second start must find and continue the first start's
 * save. The regex helpers turn the printed views into card ids and amounts for comparison.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PlayerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The start as the player runs it: the scenes, the included cookbook, a new game or the saved one, Game.Begin.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class PlayerTests
    {
        /// <summary>
        /// A new GUID per call keeps separate tests from sharing a save; the folder is only named
        /// here, not created.
        /// </summary>
        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "driftwood-player-" + Guid.NewGuid().ToString("N"));

        // The people whose cards a "show" prints.
        private static IEnumerable<string> Cards(string shown) => Regex.Matches(shown, @"PersonView <(person_\w+)>").Select(m => m.Groups[1].Value);

        // Each resource's amount as its view prints it.
        private static Dictionary<string, string> Amounts(string shown) => Regex.Matches(shown, "ResourceView <(resource_\\w+)>\\]\\s*\\n\\s*statText[^\"]*\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

        /// <summary>
        /// The fresh load gives the body its own statics, so state left by other tests in this
        /// collection can't leak into the new game.
        /// </summary>
        [Fact]
        public void TheStartLoadsANewGameAndThePeopleViewShowsTheCookbooksPeople() => NewProcess.Run<PlayerTests>(nameof(StartsANewGame));

        public static void StartsANewGame()
        {
            // The list is taken before NewGame so the lines written during the start are the ones
            // checked.
            List<string> log = GameStart.Log;
            Player player = GameStart.NewGame();

            Assert.Contains("update from null previous", log);
            Assert.Contains("finalize load", log);

            // Sorted, so the comparison with the SortedSet of shown cards is order for order.
            List<string> people = Collection.GetGroup<Person>("person").Where(p => !p.IsLocked()).Select(p => p.Id).OrderBy(id => id).ToList();
            Assert.Equal(3, people.Count);
            SortedSet<string> shown = new SortedSet<string>();
            // Each pass checks the counter, e.g. "2/3" on the second pass, then cycles right; the
            // half-second tick lets the cycle finish before the next show.
            for (int i = 0; i < people.Count; i++)
            {
                string view = player.Execute("show /Game/peopleView");
                Assert.Contains("\"" + (i + 1) + "/" + people.Count + "\"", view);
                shown.UnionWith(Cards(view));
                player.Execute("call /Game/peopleView PeopleView.CycleRight");
                player.Execute("tick 0.5");
            }
            Assert.Equal(people, shown);

            Dictionary<string, string> amounts = Amounts(player.Execute("show /Game/resourcesView"));
            Assert.Equal("20", amounts["resource_wood"]);
            Assert.Equal("50", amounts["resource_gem"]);
        }

        // A start of the player program (a process of its own, as each start of the game is) on a script.
        private static string RunPlayer(string folder, params string[] script)
        {
            string scriptFile = Path.Combine(Path.GetTempPath(), "driftwood-script-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(scriptFile, script);
            // The dotnet CLI sets DOTNET_HOST_PATH for test runs; otherwise "dotnet" is looked up
            // on the PATH.
            ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--data", folder, scriptFile })
                start.ArgumentList.Add(arg);
            using (Process player = Process.Start(start))
            {
                // Stderr is drained asynchronously while stdout is read, so neither pipe can fill
                // and block the child.
                Task<string> errors = player.StandardError.ReadToEndAsync();
                string output = player.StandardOutput.ReadToEnd();
                // Waits up to 120000 ms, two minutes.
                Assert.True(player.WaitForExit(120000), "the player did not end");
                Assert.Equal(0, player.ExitCode);
                Assert.Equal(string.Empty, errors.Result);
                return output;
            }
        }

        [Fact]
        public void ASecondStartOnTheSameFolderContinuesTheSavedGame()
        {
            string folder = NewFolder();
            string first = RunPlayer(folder,
                "tick 1", "click <forage_driftwood>", "tick 0.2", "drag <person_robert> <forage_driftwood>", "tick 0.3",
                "show /Game/resourcesView", "show /Game/peopleView", "quit");
            Assert.Contains("update from null previous", first);
            Assert.Contains("dragged /Game/peopleView", first);
            Assert.Contains("\"1/2\"", first);
            Dictionary<string, string> amounts = Amounts(first);
            // The new game shows four resources; the second start must print the same ids and
            // amounts.
            Assert.Equal(4, amounts.Count);

            string second = RunPlayer(folder, "tick 1", "show /Game/resourcesView", "show /Game/peopleView");
            Assert.Contains("load game", second);
            Assert.Contains("finalize load", second);
            Assert.DoesNotContain("update from null previous", second);
            Assert.Equal(amounts, Amounts(second));
            Assert.Contains("\"1/2\"", second);
            // Searches only after the people view's heading, where Robert, sent to forage in the
            // first start, must still be away.
            Assert.DoesNotContain("<person_robert>", second.Substring(second.IndexOf("peopleView [PeopleView]")));
        }
    }
}
