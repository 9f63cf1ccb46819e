/*
 * A view's stat value is set through Change, which copies the input into a target and either shows
 * it at once or starts a blend from whatever is on screen. Update moves the blend each frame. Show
 * is the only place the shown value is stored, and it notifies onUpdate. Delay is used up by the
 * next Change only.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// Moves a shown value (min, max, current) towards the last <see cref="Change"/> it was given,
	/// after an optional delay, and calls <see cref="onUpdate"/> each time the shown value moves.
	/// The first value, and any value given while the object is inactive, is shown at once.
	/// </summary>
	public class StatAnimator : MonoBehaviour
	{
		[SerializeField]
		private float duration = 0.5f;

		public UnityAction onUpdate;

		private Change from = new Change();
		private Change to = new Change();
		private Change shown = new Change();

		private bool hasValue;
		private bool animating;
		private float delay;
		private float wait;
		private float elapsed;

		public Change Change
		{
			set
			{
				if (value == null)
				{
					return;
				}
				// The copy means later edits to the caller's object cannot change the target
				// mid-blend.
				this.to = new Change { min = value.min, max = value.max, current = value.current };
				// A first value has nothing to blend from. An inactive object gets no Update
				// calls. A zero duration would divide by zero at the blend step.
				if (!this.hasValue || !base.isActiveAndEnabled || this.duration <= 0f)
				{
					this.hasValue = true;
					this.animating = false;
					this.Show(this.to);
					return;
				}
				// Starting from the shown value keeps a second Change made mid-blend smooth, with
				// no jump back.
				this.from = new Change { min = this.shown.min, max = this.shown.max, current = this.shown.current };
				this.wait = this.delay;
				this.delay = 0f;
				this.elapsed = 0f;
				this.animating = true;
			}
		}

		public float Delay
		{
			set { this.delay = value; }
		}

		public float Current
		{
			get { return this.shown.current; }
		}

		public float Max
		{
			get { return this.shown.max; }
		}

		public float progress
		{
			get
			{
				float range = this.shown.max - this.shown.min;
				// With an empty or inverted range the bar is all or nothing. For example, min 5,
				// max 5 and current 6 gives 1, while current 5 gives 0.
				if (range <= 0f)
				{
					return this.shown.current > this.shown.min ? 1f : 0f;
				}
				return Mathf.Clamp01((this.shown.current - this.shown.min) / range);
			}
		}

		public float Progress
		{
			get { return this.progress; }
		}

		private void Update()
		{
			if (!this.animating)
			{
				return;
			}
			// The frame that uses up the wait is not added to elapsed, so the blend starts on the
			// next frame.
			if (this.wait > 0f)
			{
				this.wait -= Time.deltaTime;
				return;
			}
			this.elapsed += Time.deltaTime;
			// With duration 0.5 and elapsed 0.25, t is 0.5, so a current going from 0 to 10 shows
			// 5.
			float t = Mathf.Clamp01(this.elapsed / this.duration);
			this.Show(new Change
			{
				min = Mathf.Lerp(this.from.min, this.to.min, t),
				max = Mathf.Lerp(this.from.max, this.to.max, t),
				current = Mathf.Lerp(this.from.current, this.to.current, t)
			});
			if (t >= 1f)
			{
				this.animating = false;
			}
		}

		private void OnDisable()
		{
			if (this.animating)
			{
				this.animating = false;
				// Snapping here means a view that comes back shows the final value and not a
				// half-finished one.
				this.Show(this.to);
			}
		}

		private void Show(Change value)
		{
			this.shown = value;
			if (this.onUpdate != null)
			{
				this.onUpdate();
			}
		}
	}
}
