/*
 * Save record of a survivor and, through ProtoInclude tags 100 and 101, of its Mech and Bird
 * subclasses. Protobuf-net writes the subclass part as a nested message, so Mech's own member
 * numbers also start at 1. Nearly every member is AsReference, so the objects a person points to
 * keep their identity across save and load.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A survivor: energy, skills and equipment, and the assignment that the person works on.
	/// FromLocation and ToLocation remember where the person last left and went.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Mech))]
	[ProtoInclude(101, typeof(Bird))]
	public class Person : Base
	{
		[SerializeField]
		private Energy energy;

		[SerializeField]
		private Amount charge;

		[SerializeField]
		private List<Skill> skills;

		[SerializeField]
		private Equipment equipment;

		/// <summary>
		/// The person and the Location it works on each hold an Assignment; when both hold the same
		/// one, AsReference writes it once and loads it back shared.
		/// </summary>
		[SerializeField]
		private Assignment assignment;

		[SerializeField]
		private Location fromLocation;

		[SerializeField]
		private Location toLocation;

		[SerializeField]
		private bool vanilla;

		[SerializeField]
		private IconInfo iconInfo;

		[SerializeField]
		private DescriptionInfo descriptionInfo;

		[SerializeField]
		private LookInfo lookInfo;

		[ProtoMember(1, AsReference = true)]
		public Energy Energy
		{
			get { return energy; }
			set { energy = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public Amount Charge
		{
			get { return charge; }
			set { charge = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public List<Skill> Skills
		{
			get { return skills; }
			set { skills = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public Equipment Equipment
		{
			get { return equipment; }
			set { equipment = value; }
		}

		[ProtoMember(5, AsReference = true)]
		public Assignment Assignment
		{
			get { return assignment; }
			set { assignment = value; }
		}

		/// <summary>
		/// These point at Location objects, not copies. When the same Location is also saved
		/// elsewhere in the graph, loading restores one instance that both places see.
		/// </summary>
		[ProtoMember(6, AsReference = true)]
		public Location FromLocation
		{
			get { return fromLocation; }
			set { fromLocation = value; }
		}

		[ProtoMember(7, AsReference = true)]
		public Location ToLocation
		{
			get { return toLocation; }
			set { toLocation = value; }
		}

		[ProtoMember(8)]
		public bool Vanilla
		{
			get { return vanilla; }
			set { vanilla = value; }
		}

		[ProtoMember(9, AsReference = true)]
		public IconInfo IconInfo
		{
			get { return iconInfo; }
			set { iconInfo = value; }
		}

		[ProtoMember(10, AsReference = true)]
		public DescriptionInfo DescriptionInfo
		{
			get { return descriptionInfo; }
			set { descriptionInfo = value; }
		}

		[ProtoMember(11, AsReference = true)]
		public LookInfo LookInfo
		{
			get { return lookInfo; }
			set { lookInfo = value; }
		}
	}
}
