using System;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A live event as the save game keeps it: its name and time window, the state it was last in and
	/// whether its intro and outro stories were told.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class LiveEvent
	{
		[SerializeField]
		private string name;

		[SerializeField]
		private DateTime start;

		[SerializeField]
		private DateTime end;

		[SerializeField]
		private LiveEventState state;

		[SerializeField]
		private bool seenIntroStory;

		[SerializeField]
		private bool seenOutroStory;

		[ProtoMember(1)]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[ProtoMember(2)]
		public DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		[ProtoMember(3)]
		public DateTime End
		{
			get { return end; }
			set { end = value; }
		}

		[ProtoMember(4)]
		public LiveEventState State
		{
			get { return state; }
			set { state = value; }
		}

		[ProtoMember(5)]
		public bool SeenIntroStory
		{
			get { return seenIntroStory; }
			set { seenIntroStory = value; }
		}

		[ProtoMember(6)]
		public bool SeenOutroStory
		{
			get { return seenOutroStory; }
			set { seenOutroStory = value; }
		}
	}
}
