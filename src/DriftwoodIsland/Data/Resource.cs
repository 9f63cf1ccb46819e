using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A resource that people gather and builds cost (wood, stone, gems, …).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Resource : Item
	{
	}
}
