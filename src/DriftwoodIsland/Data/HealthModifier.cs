using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to a person's health that an activity costs or gives.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class HealthModifier : Modifier
	{
	}
}
