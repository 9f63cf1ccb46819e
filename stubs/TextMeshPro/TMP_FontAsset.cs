// Stands in for TextMeshPro's font asset (TMPro.TMP_FontAsset): a font that a text may be given.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
