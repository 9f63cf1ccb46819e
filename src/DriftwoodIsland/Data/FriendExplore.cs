using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A friend's island, generated while playing, that stands on one of the map's dynamic slots.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class FriendExplore : Explore
	{
		[SerializeField]
		private Slot legacySlot;

		[ProtoMember(1, AsReference = true)]
		public Slot _LegacySlot
		{
			get { return legacySlot; }
			set { legacySlot = value; }
		}
	}
}
