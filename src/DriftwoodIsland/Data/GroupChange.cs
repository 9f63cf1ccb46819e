using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The models that a group's update showed and hid.
	/// </summary>
	public class GroupChange<T>
	{
		public List<T> Added = new List<T>();
		public List<T> Removed = new List<T>();
	}
}
