using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A person's health: work spends it, rest and food give it back.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Energy : Amount
	{
	}
}
