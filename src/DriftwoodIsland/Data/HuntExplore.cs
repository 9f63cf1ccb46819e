using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A hunting ground (explore type="hunt").
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class HuntExplore : Explore
	{
	}
}
