/*
 * Pooled full-screen ray effect. Init colours every ray from the sun or rainbow palette with a
 * looping colour tween, then Animate fades the rays and shade in over 2 s, holds 3 s, fades out
 * over 2 s and returns the object to the pool.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden
{
	public class GardenRays : Poolable
	{
		[SerializeField]
		private Image[] rays;

		[SerializeField]
		private Color[] sun;

		[SerializeField]
		private Color[] rainbow;

		[SerializeField]
		private Image shade;

		[SerializeField]
		private CanvasGroup alpha;

		private Sequence seq;

		public GardenRays InitSun()
		{
			for (int i = 0; i < rays.Length; i++)
			{
				Image image = rays[i];
				// Ray i blends between palette entries 2i and 2i+1, wrapping around the palette
				// length, e.g. ray 2 of a 3-colour palette uses entries 1 and 2.
				image.color = sun[i * 2 % sun.Length];
				// Each ray loops forever with its own 0.7–1 s duration and starts at a random
				// point up to 10 s in, so the rays pulse out of step.
				image.DOColor(sun[(i * 2 + 1) % sun.Length], Random.Range(0.7f, 1f)).SetLoops(-1, LoopType.Yoyo).Goto(Random.Range(0f, 10f), true);
			}
			Animate();
			return this;
		}

		public GardenRays InitRainbow()
		{
			for (int i = 0; i < rays.Length; i++)
			{
				Image image = rays[i];
				image.color = rainbow[i * 2 % rainbow.Length];
				image.DOColor(rainbow[(i * 2 + 1) % rainbow.Length], Random.Range(0.7f, 1f)).SetLoops(-1, LoopType.Yoyo).Goto(Random.Range(0f, 10f), true);
			}
			Animate();
			return this;
		}

		private void Animate()
		{
			alpha.alpha = 0f;
			shade.color = Color.clear;
			// Stretches to fill the parent, which matters after coming back from the pool.
			rectTransform.anchorMax = new Vector2(1f, 1f);
			rectTransform.anchorMin = new Vector2(0f, 0f);
			rectTransform.sizeDelta = Vector2.zero;
			seq = DOTween.Sequence();
			seq.Append(alpha.DOFade(1f, 2f));
			seq.Join(shade.DOFade(0.1f, 2f));
			seq.AppendInterval(3f);
			seq.Append(alpha.DOFade(0f, 2f));
			seq.Join(shade.DOFade(0f, 2f));
			// The object returns to the pool after the 7-second sequence ends.
			seq.OnComplete(Destroy);
			seq.Play<Sequence>();
		}

		public override void Destroy()
		{
			// The ray colour loops never end on their own, so they must be killed here.
			foreach (Image target in rays)
			{
				target.DOKill();
			}
			if (seq != null)
			{
				seq.Kill(false);
				seq = null;
			}
			base.Destroy();
		}
	}
}
