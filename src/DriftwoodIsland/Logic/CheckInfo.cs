/*
 * Holds the outcome of a trigger check: whether it can fire, a progress value and a random value.
 * ToString prints only canTrigger and progress.
 */
namespace DriftwoodIsland.Logic
{
    public struct CheckInfo 
    {
        public bool canTrigger;
        public float progress;
        public float random;

        public override string ToString()
        {
            string text = string.Format("[CheckInfo]");
            text += string.Format("canTrigger: {0}\n", canTrigger);
            text += string.Format("progress: {0}\n", progress);
            return text;
        }
    }
}
