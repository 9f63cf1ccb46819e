/*
 * Moves a group of bug images around inside this object's rect. Each bug slides from its source to
 * a random target by a fixed fraction every frame and picks a new target when it arrives, and the
 * group fades in over 0.3 seconds on Init.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace VelmeRel.Game.GardenWinter {
		/// <summary>
		/// Per-bug motion state: process is the progress from source to target, from 0 to 1, and
		/// speed is added to it once per frame.
		/// </summary>
		[System.Serializable]
		public class Bug {
		public Image image;

		[HideInInspector]
    public Vector2 target;
    [HideInInspector]
    public Vector2 source;
    [HideInInspector]
    public float process;
    [HideInInspector]
    public float speed = 0.01f;

  }

		public class GardenBug : Game.Utils.Poolable {
 		
    [SerializeField]
    private Bug[] bugs;
    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Gives each bug a random start, target and speed and restarts the fade-in from alpha 0; the
    /// garden argument is not used.
    /// </summary>
    public GardenBug Init (GameGarden garden) {
				foreach (var b in bugs)
				{
						b.target = RandomTarget();
						b.source = RandomTarget();
						b.source = RandomTarget();
						b.speed = UnityEngine.Random.Range(0.007f, 0.04f);
						b.process = 0;
				}

				canvasGroup.DOKill();
				canvasGroup.alpha = 0;
				canvasGroup.DOFade(1, 0.3f);
				return this;
    }

    /// <summary>
    /// Picks a uniform point in this rect centred on its origin: a size of 200x100 gives x in
    /// [-100, 100] and y in [-50, 50].
    /// </summary>
    private Vector2 RandomTarget() {
				return new Vector2(UnityEngine.Random.Range(-rectTransform.sizeDelta.x * 0.5f, rectTransform.sizeDelta.x * 0.5f), UnityEngine.Random.Range(-rectTransform.sizeDelta.y * 0.5f, rectTransform.sizeDelta.y * 0.5f));
    }

		private void Update()
		{
				foreach (var b in bugs)
				{
						// Progress counts frames, not time: a speed of 0.05 needs about 20 frames.
						// On arrival the bug snaps to its target, and the new speed is drawn from
						// 0.01 to 0.1, a wider range than Init uses.
						if (b.process + b.speed >= 1)
						{
                b.image.rectTransform.anchoredPosition = b.target;
                b.source = b.target;
                b.target = RandomTarget();
                b.process = 0;
                b.speed = UnityEngine.Random.Range(0.01f, 0.1f);
            }
						else
						{
                b.image.rectTransform.anchoredPosition = Vector2.Lerp(b.source, b.target, b.process);
                b.process += b.speed;
            }
				}

		}

		/// <summary>
		/// Stops the fade before base cleanup so it does not keep running on a pooled object.
		/// </summary>
		public override void Destroy()
		{
				canvasGroup.DOKill();
				base.Destroy();
		}
	}
}
