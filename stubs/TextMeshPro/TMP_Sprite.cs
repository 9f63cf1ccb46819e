// Stands in for TextMeshPro's sprite entry (TMPro.TMP_Sprite): one sprite on a sprite asset's sheet,
// with its place, size, pivot and advance.
using UnityEngine;

namespace TMPro
{
    public class TMP_Sprite
    {
        public int id;
        public string name;
        public int hashCode;
        public float x;
        public float y;
        public float width;
        public float height;
        public Vector2 pivot;
        public float xOffset;
        public float yOffset;
        public float xAdvance;
        public float scale;
        public Sprite sprite;
    }
}
