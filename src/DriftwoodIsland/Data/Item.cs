/*
 * Base record for every owned item kind, saved with protobuf-net. Each subclass is written as a
 * nested message tagged by its ProtoInclude number, so tags 1 to 4 here never clash with a
 * subclass's own members, such as Hat's 1 and 2.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Something the player owns an amount of: resources, parts, equipment, buffs and keys.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Resource))]
	[ProtoInclude(101, typeof(Part))]
	[ProtoInclude(102, typeof(Hat))]
	[ProtoInclude(103, typeof(Tool))]
	[ProtoInclude(104, typeof(Buff))]
	[ProtoInclude(105, typeof(Key))]
	[ProtoInclude(106, typeof(Food))]
	public class Item : Base
	{
		[SerializeField]
		private Amount amount;

		[SerializeField]
		private Duration duration;

		[SerializeField]
		private IconInfo iconInfo;

		[SerializeField]
		private DescriptionInfo descriptionInfo;

		/// <summary>
		/// AsReference keeps shared instances: an Amount reached from several places is written
		/// once and read back as one object.
		/// </summary>
		[ProtoMember(1, AsReference = true)]
		public Amount Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public Duration Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public IconInfo IconInfo
		{
			get { return iconInfo; }
			set { iconInfo = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public DescriptionInfo DescriptionInfo
		{
			get { return descriptionInfo; }
			set { descriptionInfo = value; }
		}
	}
}
