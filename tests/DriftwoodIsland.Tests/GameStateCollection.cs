using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The tests that drive the game's static state (the Collection, the frame loop, the scenes) run in this one
    /// collection: one at a time, and not beside any other test.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class GameStateCollection
    {
        /// <summary>
        /// This string ties each [Collection] attribute to this definition. A changed string puts a
        /// test outside it, beside others.
        /// </summary>
        public const string Name = "Game state";
    }
}
