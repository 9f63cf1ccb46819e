using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A want whose trigger happened and whose check held, waiting for its gain: the check's result
	/// (its progress orders the wants triggered together) and the object that triggered it.
	/// </summary>
	public struct TriggeredWant
	{
		public Want want;
		public CheckInfo checkInfo;
		public Base origin;
	}
}
