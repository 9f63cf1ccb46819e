using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A build's place in its upgrade line: the line's id, the level in it, its category and order.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Tier
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private int level;

		[SerializeField]
		private BuildCategory category;

		[SerializeField]
		private int order;

		[SerializeField]
		private bool visible;

		[ProtoMember(1)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[ProtoMember(2)]
		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		[ProtoMember(3)]
		public BuildCategory Category
		{
			get { return category; }
			set { category = value; }
		}

		[ProtoMember(4)]
		public int Order
		{
			get { return order; }
			set { order = value; }
		}

		[ProtoMember(5)]
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
	}
}
