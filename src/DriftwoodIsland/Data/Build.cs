using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A building in the camp: built once with the cost and parts delivered; its tier places it in its upgrade line.
	/// Question keeps whether its view shows the question side (the toggle of the build view).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Build : Location, IBindable
	{
		[SerializeField]
		private Tier tier;

		[SerializeField]
		private List<ItemAmount> parts;

		[SerializeField]
		private int slotId;

		[SerializeField]
		private bool question;

		[ProtoMember(1, AsReference = true)]
		public Tier Tier
		{
			get { return tier; }
			set { tier = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public List<ItemAmount> Parts
		{
			get { return parts; }
			set { parts = value; }
		}

		[ProtoMember(3)]
		public int SlotId
		{
			get { return slotId; }
			set { slotId = value; }
		}

		[ProtoMember(4)]
		public bool Question
		{
			get { return question; }
			set { question = value; }
		}
	}
}
