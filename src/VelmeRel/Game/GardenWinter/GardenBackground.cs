/*
 * Shows the winter garden background by loading the texture for a field type from Resources and
 * unloading the one shown before.
 */
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenBackground : BaseBehaviour
    {
        [SerializeField] private RawImage image;
        private string loadedType;

        public void SetImage(string fieldType)
        {
            // Skips reloading when the requested type matches the stored one; the stored value is
            // the upper-cased form of the last request.
            if (loadedType == fieldType)
                return;

            // The previous texture is unloaded before the new one is loaded, so only one
            // background texture is held at a time.
            if (image.texture != null)
            {
                Resources.UnloadAsset(image.texture);
                image.texture = null;
            }

            loadedType = fieldType.ToUpper();
            image.texture = Resources.Load<Texture>("winter/back_" + loadedType);
        }

        public void Destroy()
        {
            if (image.texture != null)
            {
                Resources.UnloadAsset(image.texture);
                image.texture = null;
            }
            loadedType = null;
        }
    }
}
