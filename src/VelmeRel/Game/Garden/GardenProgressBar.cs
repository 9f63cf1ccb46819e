/*
 * Sets a progress bar's fill width from a fraction, clamped to 0–1 and snapped to 5-unit steps of
 * the bar's width: for width 200 and 0.33, 66 rounds to 65, giving 0.325.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden
{
	public class GardenProgressBar : BaseBehaviour
	{
		[SerializeField]
		public Image bar;

		public void SetProgress(float percent)
		{
			float x = Mathf.Round(Mathf.Clamp01(percent) * rectTransform.rect.width / 5f) * 5f / rectTransform.rect.width;
			bar.rectTransform.anchorMax = new Vector2(x, 1f);
		}

		public void Destroy()
		{
		}
	}
}
