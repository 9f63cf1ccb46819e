namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The shop tab a shop item is sold in (the people tab is also read as Characters and PERSONS).
	/// </summary>
	public enum ShopItemType
	{
		Gem,
		Resource,
		Person,
		Essence,
		Toy,
		PersonTransform,
		Characters = Person,
		PERSONS = Person
	}
}
