namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The group a build is listed under in the build menu (tier category="...").
	/// </summary>
	public enum BuildCategory
	{
		Normal,
		Basic,
		Advanced,
		Utility,
		Fun,
		Ground,
		Skill,
		Buff,
		Hunting,
		Farming,
		Fishing,
		HuntCila,
		HuntAbuta,
		HuntParanti,
		PirateA,
		PirateB,
		PirateC,
		Shelter,
		Food,
		Resource,
		Crafting,
		Forest,
		Water,
		Boat,
		Tools,
		Jewelry,
		Beach,
		HuntBoat,
		Weapon,
		HuntTools,
		Pirate,
		PirateWeapon,
		PirateFood,
		Cook,
		Tavern
	}
}
