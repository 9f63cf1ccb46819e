using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A bird from the garden's card packs, of a rarity.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Bird : Person
	{
		[SerializeField]
		private RarityType rarity;

		[ProtoMember(1)]
		public RarityType Rarity
		{
			get { return rarity; }
			set { rarity = value; }
		}
	}
}
