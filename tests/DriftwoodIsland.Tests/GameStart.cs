using System.Collections.Generic;
using PlayerStandIn;
using UnityEngine.StandIn;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The start that the job tests share: the player starts the game on a fresh data folder (or the given one) and
    /// runs its frames until the game is ready, then ends the tutorial that a new game runs with the Sandbox debug tool's
    /// cancel. Frames don't wait for the clock (the game's own time skip moves it).
    /// Call it inside a NewProcess body, so each test has a game of its own.
    /// </summary>
    public static class GameStart
    {
        /// <summary>What the game has logged since the start.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>Starts the game; <paramref name="playTutorial"/> leaves the tutorial running.</summary>
        public static Player NewGame(string dataFolder = null, bool playTutorial = false)
        {
            // Log is static and only grows. It holds one game's lines because each body runs in a
            // process of its own.
            Engine.LogReceived += (type, text) => Log.Add(text);
            Player player = Player.Start(dataFolder);
            player.RealTime = false;
            player.Execute("tick 3");
            // Three seconds of frames must bring the game to ready, or the test fails here.
            Assert.True(Game.IsReady);
            // A new game runs the tutorial, which lets the player do only its steps: the debug tools' cancel ends it.
            if (playTutorial) return player;
            // The exact reply proves that /Sandbox was found and its cancel called.
            Assert.Equal("called Sandbox.CancelTutorial", player.Execute("call /Sandbox Sandbox.CancelTutorial"));
            player.Execute("tick 0.1");
            return player;
        }
    }
}
