// Stands in for TextMeshPro's text utilities (TMPro.TMP_TextUtilities): the simple string hash by
// which sprites and sprite assets are looked up.
namespace TMPro
{
    public static class TMP_TextUtilities
    {
        /// <summary>Hash of a string: for each character, hash * 33 then XOR the character.</summary>
        public static int GetSimpleHashCode(string s)
        {
            int hashCode = 0;
            foreach (char c in s)
            {
                hashCode = ((hashCode << 5) + hashCode) ^ c;
            }
            return hashCode;
        }
    }
}
