/*
 * Sets a fill bar's right anchor to a fraction snapped to 5-unit steps of the bar width. For
 * example, width 200 and 0.33 snap to 65/200 = 0.325.
 */
using UnityEngine;
using UnityEngine.UI;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenProgressBar : BaseBehaviour
    {
        [SerializeField] public Image bar;

        public void SetProgress(float percent)
        {
            float r = Mathf.Round(Mathf.Clamp01(percent) * rectTransform.rect.width / 5f) * 5f / rectTransform.rect.width;
            bar.rectTransform.anchorMax = new Vector2(r, 1f);
        }

        public void Destroy()
        {
        }
    }
}
