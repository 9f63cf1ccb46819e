using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to a person's energy.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class EnergyModifier : Modifier
	{
	}
}
