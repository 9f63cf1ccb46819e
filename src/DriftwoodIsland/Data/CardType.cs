/*
 * Names the kinds of card, Essence and Bird, with the values 0 and 1 in declaration order.
 */
namespace DriftwoodIsland.Data
{
	public enum CardType
	{
		Essence,
		Bird
	}
}
