using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An amount of an item: a cost, a part to deliver or a gain, with the chance to get it.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class ItemAmount : Amount
	{
		[SerializeField]
		private Item item;

		[SerializeField]
		private float chance;

		[ProtoMember(1, AsReference = true)]
		public Item Item
		{
			get { return item; }
			set { item = value; }
		}

		[ProtoMember(2)]
		public float Chance
		{
			get { return chance; }
			set { chance = value; }
		}
	}
}
