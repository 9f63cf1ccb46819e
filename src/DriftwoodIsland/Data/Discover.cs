using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An explore's discover stage: the work, duration and cost to discover the place.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Discover : Location
	{
	}
}
