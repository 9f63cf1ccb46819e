using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to a location's duration (PercentMax shortens or lengthens it).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class DurationModifier : Modifier
	{
	}
}
