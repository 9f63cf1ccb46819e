using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The healing place that the cookbook makes for each person: working on it gives the person's energy back.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Rehab : Location
	{
	}
}
