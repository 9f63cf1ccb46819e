using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to the amount of one item (a cost, a reward, a labor's production).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class ItemModifier : Modifier
	{
		[SerializeField]
		private Item item;

		[ProtoMember(1, AsReference = true)]
		public Item Item
		{
			get { return item; }
			set { item = value; }
		}
	}
}
