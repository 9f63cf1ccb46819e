// Stands in for the Thread Ninja plug-in (CielaSpike): coroutines that may hop to a background thread
// and back. Here every part runs on the frame loop's thread: JumpBack and JumpToUnity are markers that
// the task steps over at once, without waiting for a frame.
namespace CielaSpike
{
    /// <summary>
    /// Unity calls after JumpBack work here; in Thread Ninja that code runs on a background thread.
    /// </summary>
    public static class Ninja
    {
        /// <summary>Yield this to go on "in the background" (here: right away, same thread).</summary>
        public static readonly object JumpBack = new object();

        /// <summary>Yield this to go back to the frame loop (here: right away).</summary>
        public static readonly object JumpToUnity = new object();
    }
}
