namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The group a build is listed under in the build menu (tier category="..."). The build dial and BuildManager
	/// name the same groups of each tab in the same order under names of their own (Basic/Shelter, Ground/Forest,
	/// HuntCila/HuntBoat, PirateA/Pirate, ...): both names stand for one group.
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
		Cook,
		Tavern,
		Shelter = Basic,
		Food = Advanced,
		Resource = Utility,
		Crafting = Fun,
		Forest = Ground,
		Water = Skill,
		Boat = Buff,
		Tools = Hunting,
		Jewelry = Farming,
		Beach = Fishing,
		HuntBoat = HuntCila,
		Weapon = HuntAbuta,
		HuntTools = HuntParanti,
		Pirate = PirateA,
		PirateWeapon = PirateB,
		PirateFood = PirateC
	}
}
