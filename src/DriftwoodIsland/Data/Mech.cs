using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A machine that people crew: its skills are its crew's added up, with the items built into it.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Mech : Person
	{
		[SerializeField]
		private List<Person> crew;

		[SerializeField]
		private List<Item> items;

		[ProtoMember(1, AsReference = true)]
		public List<Person> Crew
		{
			get { return crew; }
			set { crew = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public List<Item> Items
		{
			get { return items; }
			set { items = value; }
		}
	}
}
