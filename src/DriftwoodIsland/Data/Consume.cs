using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The place where a food, buff or tool is used up (id "consume_" and the item's id).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Consume : Location
	{
	}
}
