using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A workplace where people (or mechs, or birds) keep producing its item as long as they stay.
	/// Slots people fit at once (Limit unless Unlimited); the production grows with the base and skill factors.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Labor : Location
	{
		[SerializeField]
		private LaborType type;

		[SerializeField]
		private int level;

		[SerializeField]
		private int slots;

		[SerializeField]
		private int limit;

		[SerializeField]
		private bool unlimited;

		[SerializeField]
		private float baseFactor;

		[SerializeField]
		private float skillFactor;

		[SerializeField]
		private ItemModifier itemModifier;

		[ProtoMember(1)]
		public LaborType Type
		{
			get { return type; }
			set { type = value; }
		}

		[ProtoMember(2)]
		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		[ProtoMember(3)]
		public int Slots
		{
			get { return slots; }
			set { slots = value; }
		}

		[ProtoMember(4)]
		public int Limit
		{
			get { return limit; }
			set { limit = value; }
		}

		[ProtoMember(5)]
		public bool Unlimited
		{
			get { return unlimited; }
			set { unlimited = value; }
		}

		[ProtoMember(6)]
		public float BaseFactor
		{
			get { return baseFactor; }
			set { baseFactor = value; }
		}

		[ProtoMember(7)]
		public float SkillFactor
		{
			get { return skillFactor; }
			set { skillFactor = value; }
		}

		[ProtoMember(8, AsReference = true)]
		public ItemModifier ItemModifier
		{
			get { return itemModifier; }
			set { itemModifier = value; }
		}
	}
}
