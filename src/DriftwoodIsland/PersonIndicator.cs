/*
 * Drives an on/off indicator made of two images. Setting On makes one of them visible and hides
 * the other. Switching on pops the on image in with a short scale tween.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using UnityEngine.UI;
using DG.Tweening;
using PathologicalGames;

namespace DriftwoodIsland
{
	public class PersonIndicator : ContainerView<Person>
	{
		[SerializeField]
		private Image imageOff;
		[SerializeField]
		private Image imageOn;

		[SerializeField]
		protected bool on;
		protected bool init;

		public bool On
		{
			get
			{
				return on;
			}
			set
			{
				bool b = value;
				// The init flag makes the very first assignment apply its visuals even when the
				// value matches the serialized default. After that, assigning the same value again
				// does nothing.
				if (b == on && init)
				{
					return;
				}
				on = value;
				init = true;
				if (on)
				{
					Show();
				}
				else
				{
					Hide();
				}
			}
		}

		public void Show()
		{
			imageOn.gameObject.SetActive(true);
			imageOff.gameObject.SetActive(false);
			// The on image restarts from zero scale, so every switch-on replays the 0.2 s OutQuad
			// grow to full size.
			imageOn.transform.localScale = Vector3.zero;
			imageOn.gameObject.transform.DOScale(1, 0.2f).SetEase(Ease.OutQuad);
		}

		public void Hide()
		{
			imageOn.gameObject.SetActive(false);
			imageOff.gameObject.SetActive(true);
			imageOff.gameObject.transform.localScale = Vector3.one;
		}
	}
}
