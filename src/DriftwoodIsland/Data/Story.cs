using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A story told in the logbook: its xml (Content, and Telling as it is being told), the location and people
	/// it happened to, and its progress, by which the logbook orders stories.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Story : Base
	{
		[SerializeField]
		private string content;

		[SerializeField]
		private string telling;

		[SerializeField]
		private Location location;

		[SerializeField]
		private List<Person> people;

		[SerializeField]
		private float progress;

		[SerializeField]
		private bool ignoreInterupt;

		[ProtoMember(1)]
		public string Content
		{
			get { return content; }
			set { content = value; }
		}

		[ProtoMember(2)]
		public string Telling
		{
			get { return telling; }
			set { telling = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public Location Location
		{
			get { return location; }
			set { location = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public List<Person> People
		{
			get { return people; }
			set { people = value; }
		}

		[ProtoMember(5)]
		public float Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		[ProtoMember(6)]
		public bool IgnoreInterupt
		{
			get { return ignoreInterupt; }
			set { ignoreInterupt = value; }
		}
	}
}
