using System.Collections.Generic;
using System.Linq;

namespace DriftwoodIsland.Data
{
	public partial class Collection
	{
		public static T GetObject <T> (string id) where T : Base
		{
			return GetObject (id) as T;
		}

		public static T GetSelected <T> (string groupId) where T : Base
		{
			Base result = null;
			GameData.Selected.TryGetValue (groupId, out result);
			return result as T;
		}

		// With asCopy the group's objects of type T come in a new list (an empty one if there is no such group);
		// without it the group's own list is given (null if there is no such group).
		public static List<T> GetGroup <T> (string id, bool asCopy = true) where T : Base
		{
			var group = GetGroup (id);

			if (!asCopy)
			{
				return group as List<T>;
			}

			if (group == null)
			{
				return new List<T> ();
			}

			return group.OfType<T> ().ToList ();
		}
	}
}
