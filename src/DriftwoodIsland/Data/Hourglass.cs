using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The game's clock. ProjectedNow is the current time plus Offset (the time skip).
	/// The current time is the server's time, counted on from the moment it was received, once the server time
	/// is enforced, and the device's UTC time otherwise. IsChecked tells that the time has been checked (with
	/// the server or without it) since the last Invalidate.
	/// </summary>
	public static class Hourglass
	{
		public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static UnityEvent onInternetReachabiliyChange = new UnityEvent();
		public static UnityEvent onHourglassCheck = new UnityEvent();

		private static bool isChecked;
		private static bool isEnforced;
		private static bool isSlow;

		private static DateTime serverTime;
		private static readonly Stopwatch sinceServerTime = new Stopwatch();

		private static bool reachabilityKnown;
		private static NetworkReachability reachability;

		private static TimeSpan offset = TimeSpan.Zero;
		private static DateTime start = DateTime.UtcNow;

		/// <summary>When the game was started (saved with the world).</summary>
		public static DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		/// <summary>The time skip added to the current time.</summary>
		public static TimeSpan Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public static bool IsChecked
		{
			get { return isChecked; }
		}

		public static bool IsEnforced
		{
			get { return isEnforced; }
		}

		/// <summary>Whether the time can be checked with a server now: the internet is reachable and not too slow.</summary>
		public static bool CanCheck
		{
			get { return !isSlow && Application.internetReachability != NetworkReachability.NotReachable; }
		}

		private static DateTime Now
		{
			get
			{
				if (isEnforced)
				{
					return serverTime + sinceServerTime.Elapsed;
				}
				return DateTime.UtcNow;
			}
		}

		public static DateTime ProjectedNow
		{
			get { return Now + offset; }
		}

		/// <summary>How long the game has been played, from Start to ProjectedNow.</summary>
		public static TimeSpan Duration
		{
			get { return ProjectedNow - start; }
		}

		public static void AddOffset(TimeSpan span)
		{
			offset += span;
		}

		/// <summary>
		/// Marks the time as checked. With enforce the given server time becomes the current time from now on;
		/// without it the device's time is used.
		/// </summary>
		public static void EnforceServerTime(bool enforce, DateTime time)
		{
			isEnforced = enforce;
			if (enforce)
			{
				serverTime = time;
				sinceServerTime.Restart();
			}
			isChecked = true;

			onHourglassCheck.Invoke();
		}

		/// <summary>The time must be checked again (e.g. after the application was paused).</summary>
		public static void Invalidate()
		{
			isChecked = false;
		}

		public static void SetInternetSpeedToSlow(bool slow)
		{
			isSlow = slow;
		}

		/// <summary>Called every frame: tells the listeners when the internet reachability changes (and once at first).</summary>
		public static void Tick()
		{
			NetworkReachability current = Application.internetReachability;
			if (!reachabilityKnown || current != reachability)
			{
				reachabilityKnown = true;
				reachability = current;
				onInternetReachabiliyChange.Invoke();
			}
		}

		public static string DateTimeToString(DateTime time)
		{
			return time.ToString("o", CultureInfo.InvariantCulture);
		}

		public static DateTime DateTimeFromString(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		public static DateTime ConvertFromUnixTimestamp(double timestamp)
		{
			return EPOCH.AddSeconds(timestamp);
		}

		public static double ConvertToUnixTimestamp(DateTime time)
		{
			return (time - EPOCH).TotalSeconds;
		}
	}
}
