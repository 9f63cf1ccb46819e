/*
 * Base record of every place people work at, saved with protobuf-net. The eight ProtoInclude tags,
 * 100 to 107, pick the concrete subclass when a save is read, and each subclass's own members sit
 * in a nested message, so their numbers can start again at 1. In a save, the tag numbers identify
 * the data, not the member names.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place people are sent to work on: it holds its cost, its duration, its amount of work done,
	/// the assignment of the people working on it and the stories that wait there.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Explore))]
	[ProtoInclude(101, typeof(Forage))]
	[ProtoInclude(102, typeof(Build))]
	[ProtoInclude(103, typeof(Labor))]
	[ProtoInclude(104, typeof(Rehab))]
	[ProtoInclude(105, typeof(Search))]
	[ProtoInclude(106, typeof(Discover))]
	[ProtoInclude(107, typeof(Consume))]
	public class Location : Base
	{
		[SerializeField]
		private Amount amount;

		[SerializeField]
		private List<ItemAmount> cost;

		[SerializeField]
		private Duration duration;

		[SerializeField]
		private Assignment assignment;

		[SerializeField]
		private List<Story> stories;

		[SerializeField]
		private DescriptionInfo descriptionInfo;

		[SerializeField]
		private IconInfo iconInfo;

		[ProtoMember(1, AsReference = true)]
		public Amount Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public List<ItemAmount> Cost
		{
			get { return cost; }
			set { cost = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public Duration Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		/// <summary>
		/// With AsReference, an Assignment that a Person also holds is written once and loads back
		/// as the same object for both, so a change made through one is seen through the other.
		/// </summary>
		[ProtoMember(4, AsReference = true)]
		public Assignment Assignment
		{
			get { return assignment; }
			set { assignment = value; }
		}

		[ProtoMember(5, AsReference = true)]
		public List<Story> Stories
		{
			get { return stories; }
			set { stories = value; }
		}

		[ProtoMember(6, AsReference = true)]
		public DescriptionInfo DescriptionInfo
		{
			get { return descriptionInfo; }
			set { descriptionInfo = value; }
		}

		[ProtoMember(7, AsReference = true)]
		public IconInfo IconInfo
		{
			get { return iconInfo; }
			set { iconInfo = value; }
		}
	}
}
