using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Everything the cookbook holds by id: items, people, locations, recipes, wants, stories and shop items.
	/// Group is the cookbook tag it came from; Generated names what made it when it was made while playing.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Item))]
	[ProtoInclude(101, typeof(Person))]
	[ProtoInclude(102, typeof(Recipe))]
	[ProtoInclude(103, typeof(Location))]
	[ProtoInclude(104, typeof(Want))]
	[ProtoInclude(105, typeof(Story))]
	[ProtoInclude(106, typeof(ShopItem))]
	public class Base
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private string group;

		[SerializeField]
		private string generated;

		[SerializeField]
		private bool isNew;

		[SerializeField]
		private Lock @lock;

		[SerializeField]
		private List<string> memory;

		[SerializeField]
		private DateTime creationTime;

		[ProtoMember(1)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[ProtoMember(2)]
		public string Group
		{
			get { return group; }
			set { group = value; }
		}

		[ProtoMember(3)]
		public string Generated
		{
			get { return generated; }
			set { generated = value; }
		}

		[ProtoMember(4)]
		public bool IsNew
		{
			get { return isNew; }
			set { isNew = value; }
		}

		[ProtoMember(5, AsReference = true)]
		public Lock Lock
		{
			get { return @lock; }
			set { @lock = value; }
		}

		[ProtoMember(6)]
		public List<string> Memory
		{
			get { return memory; }
			set { memory = value; }
		}

		[ProtoMember(7)]
		public DateTime CreationTime
		{
			get { return creationTime; }
			set { creationTime = value; }
		}
	}
}
