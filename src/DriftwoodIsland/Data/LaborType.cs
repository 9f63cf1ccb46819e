namespace DriftwoodIsland.Data
{
	/// <summary>
	/// What a labor takes and makes: people producing resources (Normal, also read as Character,
	/// Resources and LABOR), a mech assembly, or the bird cage (also read as Pond) that only birds tend.
	/// </summary>
	public enum LaborType
	{
		Normal,
		Mech,
		Bird,
		Character = Normal,
		Resources = Normal,
		LABOR = Normal,
		Birdcage = Bird,
		Pond = Bird
	}
}
