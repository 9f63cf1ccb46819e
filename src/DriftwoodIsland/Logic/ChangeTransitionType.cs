namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// What changed on a person during a mission, to be shown on the person's card afterwards.
	/// </summary>
	public enum ChangeTransitionType
	{
		Energy,
		ExploreSkill,
		ForageSkill,
		BuildSkill,
		FightSkill,
		HatEquip,
		/// <summary>
		/// Values follow declaration order, so inserting a member renumbers those after it.
		/// </summary>
		ToolEqip
	}
}
