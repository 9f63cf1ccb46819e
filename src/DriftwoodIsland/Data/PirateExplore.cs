using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The pirates' island (explore type="pirates").
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class PirateExplore : Explore
	{
	}
}
