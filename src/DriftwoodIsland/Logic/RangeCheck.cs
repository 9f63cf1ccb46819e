/*
 * Holds a check flag, a target value and three float values named less, more and equal. ToString
 * writes a [RangeCheck] header and then each field on its own line.
 */
namespace DriftwoodIsland.Logic
{
    public struct RangeCheck
    {
        public bool check;
        public float target;
        public float less;
        public float more;
        public float equal;

        public override string ToString()
        {
            string text = string.Format("[RangeCheck]\n");
            text += string.Format("check: {0}\n", check);
            text += string.Format("target: {0}\n", target);
            text += string.Format("less: {0}\n", less);
            text += string.Format("more: {0}\n", more);
            text += string.Format("equal: {0}\n", equal);
            return text;
        }
    }
}
