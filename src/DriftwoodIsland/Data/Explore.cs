using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An island place to explore: first discovered (Discover), then searched for parts (Search).
	/// Its amount, duration and cost are those of the stage it is in.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(FriendExplore))]
	[ProtoInclude(101, typeof(HuntExplore))]
	[ProtoInclude(102, typeof(PirateExplore))]
	public class Explore : Location, IBindable
	{
		[SerializeField]
		private ExploreType type;

		[SerializeField]
		private Discover discover;

		[SerializeField]
		private Search search;

		[SerializeField]
		private int slotId;

		[SerializeField]
		private int useCount;

		[ProtoMember(1)]
		public ExploreType Type
		{
			get { return type; }
			set { type = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public Discover Discover
		{
			get { return discover; }
			set { discover = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public Search Search
		{
			get { return search; }
			set { search = value; }
		}

		[ProtoMember(4)]
		public int SlotId
		{
			get { return slotId; }
			set { slotId = value; }
		}

		[ProtoMember(5)]
		public int UseCount
		{
			get { return useCount; }
			set { useCount = value; }
		}
	}
}
