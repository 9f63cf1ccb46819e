/*
 * Extension helpers for the game's data types, covering amount bookkeeping, modifier-to-change
 * conversion, timing against Hourglass.ProjectedNow, shuffling and typed dictionary lookups.
 * Amount.Change is the central mutation: it applies a Change struct's max, current and min deltas
 * in that order and hands back the magnitudes actually applied. Modifiers turn into Change values
 * through Add, which may first rewrite the modifier's Current and Max from an item's stock using
 * percent targets. The assignment and timed-effect helpers all read the projected clock, so they
 * agree with one another for any single reading of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;

using DriftwoodIsland.Data;


namespace DriftwoodIsland.Logic {
	public static class BaseExtension {
		public static bool IsEmpty(this Amount amount) {
			bool empty = false;

			// Unlimited amounts are never empty, whatever Current holds.
			if (amount.Unlimited) {
				return false;
			}

			if (Mathf.Approximately(amount.Current, amount.Min))
				empty = true;

			return empty;
		}

		public static bool IsFull(this Amount amount) {
			bool full = false;

			// Unlimited amounts are never full. Otherwise fullness is an approximate float match
			// of Current against Max.
			if (amount != null && amount.Unlimited) {
				return false;
			}

			if (Mathf.Approximately(amount.Current, amount.Max))
				full = true;

			return full;
		}

		/// <summary>
		/// Normalised fill level: with Min 0, Max 200 and Current 50 this gives 0.25. A zero-width
		/// range gives 0 rather than dividing by zero, and the result is clamped to 0..1 even when
		/// Underflow or Overflow lets Current leave the range.
		/// </summary>
		public static float Progress(this Amount amount) {
			float progress = Mathf.Approximately( (amount.Max - amount.Min), 0f ) ? 
							0f 
							: 
							(amount.Current - amount.Min) / (amount.Max - amount.Min);
			progress = Mathf.Clamp(progress,0,1);
			return progress;
		}

		public static Change ToParticle(this Amount amount) {
			Change change = new Change {
				min = amount.Min,
				max = amount.Max,
				current = amount.Current,
			};
			return change;
		}

		/// <summary>
		/// Applies deltas to max, then current, then min, so the current clamp sees the new Max but
		/// the old Min. Underflow and Overflow switch off the lower and upper clamps. The returned
		/// change holds absolute magnitudes, with current trimmed to what fitted. For example,
		/// Current 8, Max 10 and +5 with Overflow off reports 2. Sequence is bumped even for
		/// unlimited amounts.
		/// </summary>
		public static Change Change(this Amount amount, Change change) {
			if (!amount.Unlimited) {
				if (!Mathf.Approximately(0, change.max)) {
					amount.Max += change.max;
					change.max = Math.Abs(change.max);
				}

				if (!Mathf.Approximately(0, change.current)) {
					// Keep the requested delta, because change.current is rewritten below to the
					// reported value while RawCurrent must move by the full request before
					// clamping.
					float current = change.current;

					if (!amount.Underflow && amount.RawCurrent + change.current < amount.Min) {
						change.current = amount.Current;
					}
					if (!amount.Overflow && amount.RawCurrent + change.current > amount.Max) {
						change.current = amount.Max-amount.Current;
					}
					amount.RawCurrent += current;

					if (!amount.Underflow) {
						amount.RawCurrent = amount.RawCurrent < amount.Min ? amount.Min : amount.RawCurrent;
					}

					if (!amount.Overflow) {
						amount.RawCurrent = amount.RawCurrent > amount.Max ? amount.Max : amount.RawCurrent;
					}
					change.current = Math.Abs(change.current);
				}
				
				if (!Mathf.Approximately(0, change.min)) {
					amount.Min += change.min;
					change.min = Math.Abs(change.min);
				}
			}
			amount.Sequence += 1;

			return change;
		}

		public static void Change(this Modifier modifier, Change change) {
			modifier.Min	+= change.min;
			modifier.Max	+= change.max;
			modifier.Current+= change.current;
		}

		public static Change Add(this Modifier modifier) {
			Change change = new Change {
				min		= modifier.Min,
				max		= modifier.Max,
				current	= modifier.Current
			};
			return change;
		}

		/// <summary>
		/// Same as Add(Modifier, Item) but with a standalone amount and debug logging. With Current
		/// 40, Max 100, PercentCurrent 0.5 and PercentMax 0.1, percent_current is 20 and
		/// percent_max is 10. A target of "percentMax" copies 10 into the chosen field, and target
		/// strings outside the two cases leave that field untouched. The modifier itself is mutated
		/// before it is snapshotted.
		/// </summary>
		public static Change Add(this Modifier modifier, ItemAmount itemAmount) {
			Debug.LogFormat("percent current: {0}", modifier.PercentCurrent);
			Debug.LogFormat("percent max: {0}", modifier.PercentMax);
			Debug.LogFormat("target current: {0}", modifier.TargetCurrent);
			Debug.LogFormat("target max: {0}", modifier.TargetMax);

			float percent_current = itemAmount.Current * modifier.PercentCurrent;
			float percent_max = itemAmount.Max * modifier.PercentMax;
			if (!string.IsNullOrEmpty(modifier.TargetCurrent)) {
				switch (modifier.TargetCurrent) {
					case "percentCurrent":
					modifier.Current = percent_current;
					break;
					case "percentMax":
					modifier.Current = percent_max;
					break;
				}
			}
			if (!string.IsNullOrEmpty(modifier.TargetMax)) {
				switch (modifier.TargetMax) {
					case "percentCurrent":
					modifier.Max = percent_current;
					break;
					case "percentMax":
					modifier.Max = percent_max;
					break;
				}
			}

			return modifier.Add();
		}

		public static Change Add(this Modifier modifier, Item item) {
			float percent_current = item.Amount.Current * modifier.PercentCurrent;
			float percent_max = item.Amount.Max * modifier.PercentMax;
			if (!string.IsNullOrEmpty(modifier.TargetCurrent)) {
				switch (modifier.TargetCurrent) {
					case "percentCurrent":
					modifier.Current = percent_current;
					break;
					case "percentMax":
					modifier.Current = percent_max;
					break;
				}
			}
			if (!string.IsNullOrEmpty(modifier.TargetMax)) {
				switch (modifier.TargetMax) {
					case "percentCurrent":
					modifier.Max = percent_current;
					break;
					case "percentMax":
					modifier.Max = percent_max;
					break;
				}
			}

			return modifier.Add();
		}

		public static Change Add(this ItemModifier modifier) {
			return Add(modifier, modifier.Item);
		}

		/// <summary>
		/// Cost variant of Add: current and max are rounded down to a few leading digits for
		/// display-friendly prices.
		/// </summary>
		public static Change AddRecalculated(this ItemModifier modifier) {
			Change change = modifier.Add();
			change.current = RecalculateCost(change.current);
			change.max = RecalculateCost(change.max);
			return change;
		}

		/// <summary>
		/// Floors the cost, then for magnitudes of 1000 or more drops all but the leading digits,
		/// keeping at least three trailing zeros. 123456.7 has 6 digits, so the magnitude is max(3,
		/// 2) = 3 and the result is 123000. 12345678 has magnitude 4, giving 12345000. 999.9 gives
		/// 999. Flooring goes toward negative infinity, so -1500.5 gives -2000.
		/// </summary>
		static float RecalculateCost(float cost) {
			int cost_rounded = 0;

			cost_rounded = Mathf.FloorToInt(cost);

			int cost_string_length = Mathf.Abs(cost_rounded).ToString().Length;

			if (Mathf.Abs(cost) < 1000) {
				cost_rounded = Mathf.FloorToInt(cost);
			}
			else if(Mathf.Abs(cost) >= 1000) {
				int sig_magnitude = cost_string_length - 4;
				sig_magnitude = Mathf.Max (3, sig_magnitude);

				cost_rounded = Mathf.FloorToInt(cost / Mathf.Pow(10,sig_magnitude)) * (int)Mathf.Pow(10, sig_magnitude);
			}
			return cost_rounded;
		}

		public static Change Remove(this Modifier modifier) {
			Change change = modifier.Add().Inverse;
			return change;
		}

		/// <summary>
		/// Fraction of the assignment's span already elapsed. It is also stored on the assignment.
		/// With Start 10:00, End 11:00 and projected now 10:15, used time is 60 − 45 = 15 minutes
		/// and the fraction is 0.25. Zero used time returns 0, which also covers a zero-length
		/// span, and the value is clamped to 0..1.
		/// </summary>
		public static double Progress(this Assignment assignment) {
			TimeSpan timeLeft = assignment.End.Subtract(Hourglass.ProjectedNow);
			TimeSpan timeTotal = assignment.End.Subtract(assignment.Start);
			double usedTime = timeTotal.TotalMilliseconds - timeLeft.TotalMilliseconds;
			assignment.Progress = Math.Abs(usedTime) <= 0 ? 0 : usedTime/timeTotal.TotalMilliseconds;
			assignment.Progress = Math.Max( Math.Min( assignment.Progress, 1 ), 0);
			return assignment.Progress;
		}

		/// <summary>
		/// Inverse of Progress: moves Start and End so that the given fraction of the location's
		/// projected duration has passed at projected now. With 10 minutes and 0.3, Start is now
		/// minus 3 minutes and End is now plus 7. Returns the total duration in milliseconds, not
		/// the progress.
		/// </summary>
		public static double Progress(this Assignment assignment, double progress) {
			double totalDuration = DurationExtension.ProjectedDuration(assignment.Location).TotalMilliseconds;
			TimeSpan usedTime = new TimeSpan(	0, 0, 0, 0,
				(int)(progress * totalDuration ) );
			TimeSpan timeLeft = new TimeSpan(	0, 0, 0, 0,
				(int)(( 1 - progress ) * totalDuration ) );
			assignment.Start = Hourglass.ProjectedNow.Subtract( usedTime );
			assignment.End = Hourglass.ProjectedNow.Add( timeLeft );
			return totalDuration;
		}

		public static bool IsOldEnough( this Base obj, TimeSpan age ) {
			return obj != null && Hourglass.ProjectedNow - obj.CreationTime >= age;
		}

		public static bool IsReady( this TimedEffect timedEffect ) {
			if ( timedEffect == null ) {
				return false;
			}
			// Strictly after CooldownEnd, so the effect is not ready at the exact end instant.
			return timedEffect.CooldownEnd < Hourglass.ProjectedNow;
		}

		public static bool IsActive( this TimedEffect timedEffect ) {
			return timedEffect.IsActive( Hourglass.ProjectedNow );
		}

		public static bool IsActive( this TimedEffect timedEffect, DateTime time ) {
			if ( timedEffect == null ) {
				return false;
			}
			// Half-open window: active at EffectStart, inactive from EffectEnd on.
			return timedEffect.EffectStart <= time && time < timedEffect.EffectEnd;
		}

		/// <summary>
		/// A null effect counts as cooling down, the opposite of IsReady's false. Both bounds are
		/// exclusive.
		/// </summary>
		public static bool IsCooldown( this TimedEffect timedEffect) {
			if ( timedEffect == null ) {
				return true;
			}
			return timedEffect.CooldownStart < Hourglass.ProjectedNow && Hourglass.ProjectedNow < timedEffect.CooldownEnd;
		}

		/// <summary>
		/// Length of overlap between the effect window and [start, end). An effect from 10:00 to
		/// 12:00 in a window from 11:00 to 14:00 gives 1 hour, and no overlap gives zero.
		/// </summary>
		public static TimeSpan DurationActive(this TimedEffect timedEffect, DateTime start, DateTime end ) {
			if ( timedEffect == null ) {
				return TimeSpan.Zero;
			}

			if (timedEffect.EffectEnd > start && timedEffect.EffectStart < end ) {
				DateTime startMax = timedEffect.EffectStart < start ? start : timedEffect.EffectStart;
				DateTime endMin = timedEffect.EffectEnd > end ? end : timedEffect.EffectEnd;
				return endMin - startMax;
			}
			return TimeSpan.Zero;
		}

		public static Sprite GetIcon(this IconInfo iconInfo) {
			if ( iconInfo == null ) {
				return null;
			}
			return Collection.GetIcon(iconInfo.IconId, Collection.IconType.Id);
		}

		/// <summary>
		/// Shuffle the specified list and seed (optional). If seed is -1, it will not set seed.
		/// </summary>
		/// <param name="list">List.</param>
		/// <param name="seed">seed to set before shuffle.</param>
		public static void Shuffle<T>(this IList<T> list, int seed = -1) {
			// Only positive seeds reseed, so 0 and negative values both leave the state alone.
			// InitState resets Unity's global Random, which affects every later draw elsewhere.
			if (seed > 0) {
				UnityEngine.Random.InitState(seed);
			}
			int n = list.Count;
			// Fisher–Yates: each pass swaps slot n with a random slot in 0..n inclusive, since
			// Range's int max is exclusive.
			while (n > 1) {
				n--;
				int k = UnityEngine.Random.Range(0, n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		public static bool TryGetValue(this Dictionary<string, object> dict, string key, out string value) {
			object obj = null;
			value = null;
			try {
				if(dict.TryGetValue(key, out obj)) {
					value = obj as string;
				}
			} catch {
				value = null;
			}

			// Missing keys, non-string values and empty strings all report false.
			return !string.IsNullOrEmpty(value);
		}

		public static bool TryGetValue(this Dictionary<string, object> dict, string key, out Dictionary<string, object> value ) {
			object obj = null;
			value = null;
			try {
				if(dict.TryGetValue(key, out obj)) {
					value = obj as Dictionary<string, object>;
				}
			} catch {
				value = null;
			}

			// True only when the key holds a nested Dictionary<string, object>. Other value types
			// yield null and false.
			return (value != null);
		}
	}
}
