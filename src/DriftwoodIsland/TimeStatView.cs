/*
 * The remaining and total fields are set only by SetTime, Init, a rush or the tick. SetTime also
 * restarts the one-second tick, so the countdown lines up with each new value. Refresh draws the
 * state: the text, a bar at 1 minus remaining over total, the boost indicator and the tap icon.
 * While rushing is set, SetTime is ignored. Every way a rush ends goes through EndRush, which
 * leaves zero on screen before it raises RushEnd.
 */
using System;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// Shows the time left of a duration: the text counts down each second between two SetTime calls,
	/// the bar fills as the time passes. A rush runs the time left down to zero, then calls RushEnd.
	/// </summary>
	public class TimeStatView : StatView
	{
		[SerializeField]
		private Sprite tapSprite;

		[SerializeField]
		private GameObject boostIndicator;

		[SerializeField]
		private float rushDuration = 1f;

		private TimeSpan remaining = TimeSpan.Zero;
		private TimeSpan total = TimeSpan.Zero;
		private bool boosted;
		private bool tap;

		private float tickTime;

		private bool rushing;
		private float rushTime;
		private TimeSpan rushFrom = TimeSpan.Zero;

		public event Action RushEnd;

		public bool Rushing
		{
			get { return this.rushing; }
		}

		public override void Init()
		{
			base.Init();
			this.remaining = TimeSpan.Zero;
			this.total = TimeSpan.Zero;
			this.boosted = false;
			this.tap = false;
			this.rushing = false;
			this.tickTime = 0f;
			if (this.iconImage != null)
			{
				this.iconImage.overrideSprite = null;
			}
		}

		public override void Clear()
		{
			this.rushing = false;
			base.Clear();
		}

		/// <summary>Shows a tap to hurry the time instead of the clock icon.</summary>
		public void SetTap()
		{
			this.tap = true;
			if (this.iconImage != null)
			{
				this.iconImage.overrideSprite = this.tapSprite;
			}
		}

		public void SetTime(DateTime start, DateTime end, DateTime now, bool boosted = false)
		{
			// For example, an end 600 seconds after start, with now 240 seconds after start, gives
			// a remaining of 360 seconds and a total of 600, so the bar is at 0.4.
			this.SetTime(end - now, end - start, boosted);
		}

		public void SetTime(TimeSpan remaining, TimeSpan total, bool boosted = false)
		{
			// New times would fight the rush animation, so they are ignored until EndRush clears
			// the flag.
			if (this.rushing)
			{
				return;
			}
			// Negative inputs are clamped to zero, so an end time already passed reads as zero and
			// not as a negative span.
			this.remaining = remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
			this.tickTime = 0f;
			this.total = total < TimeSpan.Zero ? TimeSpan.Zero : total;
			this.boosted = boosted;
			this.Refresh();
		}

		/// <summary>Starts the next one-second tick of the countdown from now.</summary>
		public void ResetTickTime()
		{
			this.tickTime = 0f;
		}

		public void Rush()
		{
			this.rushFrom = this.remaining;
			this.rushTime = 0f;
			this.rushing = true;
			// An inactive object gets no Update calls, so the rush would never finish. Ending it
			// here still raises RushEnd.
			if (!base.isActiveAndEnabled)
			{
				this.EndRush();
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			if (this.fontReplace != null)
			{
				this.fontReplace.Replace("en");
			}
			if (this.statText != null)
			{
				this.statText.text = DisplayUtil.ToString(this.remaining);
			}
			// A zero total shows a full bar, which also avoids dividing by zero.
			float progress = this.total.TotalSeconds > 0 ? 1f - (float)(this.remaining.TotalSeconds / this.total.TotalSeconds) : 1f;
			this.SetBarProgress(this.fullImage, progress);
			if (this.boostIndicator != null && this.boostIndicator.activeSelf != this.boosted)
			{
				this.boostIndicator.SetActive(this.boosted);
			}
			if (this.tap && this.iconImage != null)
			{
				this.iconImage.overrideSprite = this.tapSprite;
			}
		}

		private void Update()
		{
			if (this.rushing)
			{
				this.rushTime += Time.deltaTime;
				float t = this.rushDuration > 0f ? Mathf.Clamp01(this.rushTime / this.rushDuration) : 1f;
				// For example, with rushFrom at 30 seconds and rushDuration at 1, a rushTime of
				// 0.5 leaves 15 seconds.
				this.remaining = TimeSpan.FromSeconds(this.rushFrom.TotalSeconds * (1f - t));
				this.Refresh();
				if (t >= 1f)
				{
					this.EndRush();
				}
				return;
			}
			// an idle duration (the whole time left) stands still until work starts
			if (this.remaining <= TimeSpan.Zero || this.remaining >= this.total)
			{
				return;
			}
			this.tickTime += Time.deltaTime;
			if (this.tickTime >= 1f)
			{
				// Subtracting 1 keeps the leftover fraction for the next tick. Even a frame longer
				// than a second ticks only once.
				this.tickTime -= 1f;
				this.remaining -= TimeSpan.FromSeconds(1);
				if (this.remaining < TimeSpan.Zero)
				{
					this.remaining = TimeSpan.Zero;
				}
				this.Refresh();
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Disabling mid-rush finishes it, so listeners of RushEnd are never left waiting.
			if (this.rushing)
			{
				this.EndRush();
			}
		}

		private void EndRush()
		{
			// The flag is cleared before RushEnd is raised, so a handler can call SetTime again
			// straight away.
			this.rushing = false;
			this.remaining = TimeSpan.Zero;
			this.Refresh();
			if (this.RushEnd != null)
			{
				this.RushEnd();
			}
		}
	}
}
