using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// People working on a location from Start to End on the game's clock. A production ends when
	/// its time is up; a labour goes on, with each person's start kept in TimeStamps.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Assignment
	{
		[SerializeField]
		private AssignmentType type;

		[SerializeField]
		private AssignmentState state;

		[SerializeField]
		private DateTime start;

		[SerializeField]
		private DateTime end;

		[SerializeField]
		private double progress;

		[SerializeField]
		private Location location;

		[SerializeField]
		private List<Person> people;

		[SerializeField]
		private Dictionary<Person, DateTime> timeStamps;

		[ProtoMember(1)]
		public AssignmentType Type
		{
			get { return type; }
			set { type = value; }
		}

		[ProtoMember(2)]
		public AssignmentState State
		{
			get { return state; }
			set { state = value; }
		}

		[ProtoMember(3)]
		public DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		[ProtoMember(4)]
		public DateTime End
		{
			get { return end; }
			set { end = value; }
		}

		[ProtoMember(5)]
		public double Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		[ProtoMember(6, AsReference = true)]
		public Location Location
		{
			get { return location; }
			set { location = value; }
		}

		[ProtoMember(7, AsReference = true)]
		public List<Person> People
		{
			get { return people; }
			set { people = value; }
		}

		[ProtoMember(8)]
		public Dictionary<Person, DateTime> TimeStamps
		{
			get { return timeStamps; }
			set { timeStamps = value; }
		}
	}
}
