using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Food that people eat to get energy back.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Food : Item
	{
	}
}
