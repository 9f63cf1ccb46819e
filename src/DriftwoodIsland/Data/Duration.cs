/*
 * Stores a length of time as four separate int fields, saved as protobuf members 1 to 4. Nothing
 * here normalises them, so 90 minutes stays 90 rather than becoming 1 hour 30, and adding up a
 * total is left to the reader.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// How long a work takes: days, hours, minutes and seconds.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Duration
	{
		[SerializeField]
		private int days;

		[SerializeField]
		private int hours;

		[SerializeField]
		private int minutes;

		[SerializeField]
		private int seconds;

		[ProtoMember(1)]
		public int Days
		{
			get { return days; }
			set { days = value; }
		}

		[ProtoMember(2)]
		public int Hours
		{
			get { return hours; }
			set { hours = value; }
		}

		[ProtoMember(3)]
		public int Minutes
		{
			get { return minutes; }
			set { minutes = value; }
		}

		[ProtoMember(4)]
		public int Seconds
		{
			get { return seconds; }
			set { seconds = value; }
		}
	}
}
