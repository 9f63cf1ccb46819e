using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to the amounts of a build's costs.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class ItemAmountModifier : Modifier
	{
	}
}
