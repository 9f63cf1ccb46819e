namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Where a value pack was bought from, so the buy animation plays there.
	/// </summary>
	public enum ValuePackUseType
	{
		BUY_FROM_SHOP_ITEM,
		BUY_FROM_VIEW
	}
}
