using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// An event of the work (Work.OnAssignmentComplete, Work.OnPeopleAdd, …).
	/// </summary>
	public class WorkEvent<T> : UnityEvent<T>
	{
	}
}
