using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place people forage at, over and over: each work gains the item amount, for its cost.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Forage : Location
	{
		[SerializeField]
		private ItemAmount itemAmount;

		[ProtoMember(1, AsReference = true)]
		public ItemAmount ItemAmount
		{
			get { return itemAmount; }
			set { itemAmount = value; }
		}
	}
}
