using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// One change on a person (its value before and after), kept by the PersonManager until it is shown.
	/// </summary>
	public class ChangeTransition
	{
		public Change from;
		public Change to;
		/// <summary>
		/// Says which kind of change the from/to pair describes.
		/// </summary>
		public ChangeTransitionType type;
	}
}
