/*
 * Pooled UI icon that flies from a source point to a target point after an optional delay, then
 * blinks its target once. Its particle trail gets two more seconds to play out before the icon
 * returns to the pool. Init sets up all state, and LateUpdate runs the phases: waiting, flying,
 * and the ended countdown.
 */
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden
{
	[RequireComponent(typeof(Image))]
	public class GardenParticle : Poolable
	{
		[SerializeField]
		private ParticleSystem particles;

		private Image image;

		private Vector2 target;

		private Vector2 speed;

		private float stepTime;

		private float delay;

		private IBlinkable blinkTarget;

		/// <summary>
		/// Once true, delay is reused as the countdown before pooling instead of as the start
		/// delay.
		/// </summary>
		private bool ended;

		protected override void Awake()
		{
			image = GetComponent<Image>();
			base.Awake();
		}

		public void Init(Sprite icon, Vector2 source, Vector2 target, Vector2 speed, float delay, IBlinkable blinkTarget)
		{
			this.blinkTarget = blinkTarget;
			if (particles != null) particles.Clear();
			this.delay = delay;
			rectTransform.position = source;
			this.target = target;
			this.speed = speed;
			image.sprite = icon;
			stepTime = 1f;
			image.SetNativeSize();
			// The icon stays hidden while a start delay is pending and is revealed when the delay
			// runs out in LateUpdate.
			image.enabled = delay <= 0f;
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;
			ended = false;
			if (particles != null)
			{
				particles.Play();
			}
		}

		private void LateUpdate()
		{
			if (ended)
			{
				// Ended phase: wait out the 2 seconds set on arrival, then return to the pool.
				if (delay > 0f)
				{
					delay -= Time.deltaTime;
					if (delay <= 0f)
					{
						Destroy();
					}
				}
				return;
			}
			if (delay > 0f)
			{
				delay -= Time.deltaTime;
				if (delay <= 0f)
				{
					image.enabled = true;
				}
				return;
			}
			// The SmoothDamp time shrinks geometrically, so the approach speeds up each frame;
			// after 10 frames it is about 0.93^10 ≈ 0.48.
			stepTime *= 0.93f;
			Vector2 vector = Vector2.SmoothDamp(rectTransform.position, target, ref speed, stepTime, float.PositiveInfinity, Time.deltaTime);
			rectTransform.position = vector;
			// Arrival means within √3 ≈ 1.73 units of the target, since the squared distance is
			// compared with 3.
			if ((vector - target).sqrMagnitude < 3f)
			{
				if (blinkTarget != null)
				{
					blinkTarget.Blink();
					// Clearing the target makes the blink fire only once.
					blinkTarget = null;
				}
				ended = true;
				image.enabled = false;
				delay = 2f;
			}
		}

		private void Remove()
		{
		}

		public override void Destroy()
		{
			blinkTarget = null;
			if (particles != null) particles.Stop();
			base.Destroy();
		}
	}
}
