namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A difference in min, max and current that an amount gains, loses or shows.
	/// </summary>
	public class Change
	{
		public float min;
		public float max;
		public float current;

		public Change Inverse
		{
			get
			{
				return new Change { min = -min, max = -max, current = -current };
			}
		}
	}
}
