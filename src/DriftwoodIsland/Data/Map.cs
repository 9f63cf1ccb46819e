using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The explore map's slots: fixed slots for the cookbook's explores (map xml objectgroup "fixedSlots"),
	/// dynamic slots for generated islands ("dynamicSlots").
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Map : TileLayout
	{
		[SerializeField]
		private Dictionary<int, Slot> fixedSlots = new Dictionary<int, Slot>();

		[SerializeField]
		private Dictionary<int, Slot> dynamicSlots = new Dictionary<int, Slot>();

		[ProtoMember(1)]
		public Dictionary<int, Slot> FixedSlots
		{
			get { return fixedSlots; }
			set { fixedSlots = value; }
		}

		[ProtoMember(2)]
		public Dictionary<int, Slot> DynamicSlots
		{
			get { return dynamicSlots; }
			set { dynamicSlots = value; }
		}
	}
}
