/*
 * Turns Duration data into TimeSpans with a one-second floor and picks the base duration for a
 * location, depending on its kind and whether it is being worked. ProjectedDuration then passes
 * most locations through ProjectDuration. That step replaces long durations with fixed short ones
 * while a gem or ad steam-engine boost is active, with gems taking precedence. Rehab and
 * PirateExplore skip the boost.
 */
using System;

using UnityEngine;

using DriftwoodIsland.Data;


namespace DriftwoodIsland.Logic {
	public static class DurationExtension {
		public static TimeSpan Countdown(this Duration duration, TimeSpan countdown ) {
			return duration.Countdown( countdown.Days, 
				countdown.Hours,
				countdown.Minutes, 
				countdown.Seconds );
		}

		/// <summary>
		/// Writes the parts back into the Duration and bumps Seconds to 1 when the total is under a
		/// second, so the stored data respects the same floor Countdown() applies.
		/// </summary>
		public static TimeSpan Countdown(this Duration duration, int days, int hours, int minutes, int seconds ) {
			duration.Days = days;
			duration.Hours = hours;
			duration.Minutes = minutes;
			duration.Seconds = seconds;

			if (duration.Countdown().TotalSeconds < 1 ) {
				duration.Seconds = 1;
			}

			return duration.Countdown();
		}

		public static TimeSpan Countdown(this Duration duration ) {
			TimeSpan difference = new TimeSpan(duration.Days, duration.Hours, duration.Minutes, duration.Seconds);

			if (difference.TotalSeconds < 1) {
				difference = TimeSpan.FromSeconds(1);
			}

			return difference;
		}

		public static TimeSpan Countdown(this Location location ) {
			if (location.IsBusyWorking()) {
				return location.Assignment.Countdown();
			} else {
				return location.Duration();
			}
		}

		/// <summary>
		/// Starts at 1 ms, which an exploration that already has stories or a null location keeps.
		/// Explorations use their Search duration only when searching, the world uses parts and
		/// there are no stories. Otherwise, if there are no stories, they use the Discover
		/// duration.
		/// </summary>
		public static TimeSpan Duration(this Location location ) {
			TimeSpan duration = new TimeSpan(0,0,0,0,1);

			// check if this now is an exploration and we are playing this with explorationParts
			if (location is Explore) {
				Explore exploration = location as Explore;
				if (exploration.IsSearch() && Collection.World.UseParts && exploration.HasStories() == false ) {
					duration = exploration.Search.Duration.Countdown();
				} else if (exploration.HasStories() == false ) {
					duration = exploration.Discover.Duration.Countdown();
				}
			} else if (location?.Duration != null) {
				duration = location.Duration.Countdown();
			}
			return duration;
		}

		public static TimeSpan Countdown(this Assignment assignment) {
			return assignment.End.Subtract(Hourglass.ProjectedNow);
		}

		public static TimeSpan ProjectedDuration(this Location location ) {
			if (location is Rehab) {
				return location.Duration();
			} else if (location is PirateExplore) {
				return location.Duration();
			} else {
				return ProjectDuration(location.Duration());
			}
		}

		/// <summary>
		/// Remaining time while the location's assignment is in WORK state, otherwise the full
		/// projected duration.
		/// </summary>
		public static TimeSpan ProjectedCountdown(this Location location ) {
			if (location.IsOccupied() && location.Assignment.State == AssignmentState.WORK ) {
				return location.Countdown();
			} else {
				return location.ProjectedDuration();
			}
		}

		/// <summary>
		/// Start time placing the given fraction of the projected duration before projected now.
		/// ProjectEnd below is its counterpart.
		/// </summary>
		static DateTime ProjectStart(Location location, double progress) {
			TimeSpan total = location.ProjectedDuration();
			return Hourglass.ProjectedNow.AddMilliseconds(-total.TotalMilliseconds*progress);
		}

		static DateTime ProjectEnd(Location location, double progress) {
			TimeSpan total = location.ProjectedDuration();
			return Hourglass.ProjectedNow.AddMilliseconds(total.TotalMilliseconds * (1-progress));
		}

		/// <summary>
		/// Tier thresholds shared by both boosts. The Gems and Ads tables below give the shortened
		/// duration for each tier.
		/// </summary>
		static TimeSpan bigHourLimit = new TimeSpan(36, 0, 0);
		static TimeSpan mediumHourLimit = new TimeSpan(12, 0, 0);
		static TimeSpan hourLimit = new TimeSpan(2, 0, 0);
		static TimeSpan minuteLimit = new TimeSpan(0, 10, 0);
		static TimeSpan secondLimit = new TimeSpan(0, 0, 3);

		static TimeSpan bigHourTimeSpanGems = new TimeSpan(6, 0, 0);
		static TimeSpan mediumTimeSpanGems = new TimeSpan(1, 0, 0);
		static TimeSpan hourTimeSpanGems = new TimeSpan(0, 20, 0);
		static TimeSpan minuteTimeSpanGems = new TimeSpan(0, 1, 0);
		static TimeSpan secondTimeSpanGems = new TimeSpan(0, 0, 3);

		static TimeSpan bigHourTimeSpanAds = new TimeSpan(10, 0, 0);
		static TimeSpan mediumTimeSpanAds = new TimeSpan(2, 0, 0);
		static TimeSpan hourTimeSpanAds = new TimeSpan(0, 45, 0);
		static TimeSpan minuteTimeSpanAds = new TimeSpan(0, 5, 0);
		static TimeSpan secondTimeSpanAds = new TimeSpan(0, 0, 3);

		static TimeSpan ProjectCountdown(TimeSpan timeSpan) {
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Picks the highest tier the span reaches. For example, 5 hours with the gem boost is ≥ 2
		/// hours but &lt; 12 hours, so it returns 20 minutes, while the ad boost gives 45 minutes.
		/// Spans under 3 seconds are returned as they are. The ad boost is consulted only when the
		/// gem boost is absent or inactive.
		/// </summary>
		static TimeSpan ProjectDuration(TimeSpan timeSpan) {
			if (Collection.World.SteamEngineGems != null &&
				Collection.World.SteamEngineGems.IsActive()) {
				if (timeSpan>=bigHourLimit) {
					return bigHourTimeSpanGems;
				} else if (timeSpan>=mediumHourLimit) {
					return mediumTimeSpanGems;
				} else if (timeSpan>=hourLimit) {
					return hourTimeSpanGems;
				} else if (timeSpan>=minuteLimit) {
					return minuteTimeSpanGems;
				} else if (timeSpan>=secondLimit) {
					return secondTimeSpanGems;
				} else {
					return timeSpan;
				}
			} else if (Collection.World.SteamEngineAds != null && 
				Collection.World.SteamEngineAds.IsActive()) {
				if (timeSpan>=bigHourLimit) {
					return bigHourTimeSpanAds;
				} else if (timeSpan>=mediumHourLimit) {
					return mediumTimeSpanAds;
				} else if (timeSpan>=hourLimit) {
					return hourTimeSpanAds;
				} else if (timeSpan>=minuteLimit) {
					return minuteTimeSpanAds;
				} else if (timeSpan>=secondLimit) {
					return secondTimeSpanAds;
				} else {
					return timeSpan;
				}
			}
			return timeSpan;
		}
	}
}
