/// <summary>
/// Kind of garden mini-game that a story's garden node opens.
/// </summary>
public enum GardenType {
	/// <summary>
	/// The only type for which Interpret raises onGardenStart.
	/// </summary>
	Winter
}
