using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The slots the camp's builds stand on (camp xml objects), and the slots of each tier line.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Camp : TileLayout
	{
		[SerializeField]
		private Dictionary<int, Slot> slots = new Dictionary<int, Slot>();

		[SerializeField]
		private Dictionary<string, List<Slot>> tiers = new Dictionary<string, List<Slot>>();

		[ProtoMember(1)]
		public Dictionary<int, Slot> Slots
		{
			get { return slots; }
			set { slots = value; }
		}

		[ProtoMember(2)]
		public Dictionary<string, List<Slot>> Tiers
		{
			get { return tiers; }
			set { tiers = value; }
		}
	}
}
