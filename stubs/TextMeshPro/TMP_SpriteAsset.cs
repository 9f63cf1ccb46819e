// Stands in for TextMeshProUGUI's sprite asset (TMPro.TMP_SpriteAsset): a sprite sheet, the sprites
// placed on it and the material that shows them inline in texts.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public Texture spriteSheet;
        public List<TMP_Sprite> spriteInfoList;
    }
}
