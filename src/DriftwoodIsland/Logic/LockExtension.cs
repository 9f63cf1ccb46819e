using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Locking of the cook book's objects. An object's Lock counts how often it was unlocked: a count above zero
	/// is unlocked, zero is sealed (never unlocked), and a locked object that was unlocked before keeps its count
	/// as a negative number so that unlocking it again goes on counting. A blacklisted object (hidden for a while,
	/// e.g. by a live event) carries the BLACKLIST tag in its memory. An object's creation time is set when it is
	/// first unlocked, unless it has one already.
	/// </summary>
	public static class LockExtension
	{
		public const string BLACKLIST = "blacklist";

		public static bool IsLocked(this Base obj)
		{
			if (obj == null || obj.Lock == null)
				return false;

			return obj.Lock.Count <= 0f;
		}

		/// <summary>Never unlocked.</summary>
		public static bool IsSealed(this Base obj)
		{
			if (obj == null || obj.Lock == null)
				return false;

			return obj.Lock.Count == 0f;
		}

		public static void Unlock(this Base obj)
		{
			if (obj == null)
				return;

			if (obj.Lock == null)
				obj.Lock = new Lock();

			// an object comes into the game when it is first unlocked: its age counts from then
			if (obj.Lock.Count == 0f && obj.CreationTime == default(System.DateTime))
				obj.CreationTime = Hourglass.ProjectedNow;

			obj.Lock.Count = (obj.Lock.Count < 0f ? -obj.Lock.Count : obj.Lock.Count) + 1f;
		}

		public static void Lock(this Base obj)
		{
			if (obj == null)
				return;

			if (obj.Lock == null)
				obj.Lock = new Lock();

			if (obj.Lock.Count > 0f)
				obj.Lock.Count = -obj.Lock.Count;
		}

		public static bool IsBlacklisted(this Base obj)
		{
			return obj != null && obj.Memory != null && obj.Memory.Contains(BLACKLIST);
		}

		public static void Blacklist(this Base obj, bool blacklist = true)
		{
			if (obj == null)
				return;

			if (obj.Memory == null)
				obj.Memory = new List<string>();

			if (blacklist)
			{
				if (!obj.Memory.Contains(BLACKLIST))
					obj.Memory.Add(BLACKLIST);
			}
			else
			{
				obj.Memory.RemoveAll(x => x == BLACKLIST);
			}
		}
	}
}
