/*
 * Base of the six modifier kinds, which protobuf-net tells apart by ProtoInclude tags 100 to 105.
 * The subclasses add what is changed, such as ItemModifier's item or SkillModifier's skill type,
 * while this class holds the numbers to apply.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to apply to an amount: fixed min, max and current, or a percent of
	/// the target's current or max (TargetCurrent/TargetMax name which percent is used).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(ItemModifier))]
	[ProtoInclude(101, typeof(ItemAmountModifier))]
	[ProtoInclude(102, typeof(EnergyModifier))]
	[ProtoInclude(103, typeof(SkillModifier))]
	[ProtoInclude(104, typeof(DurationModifier))]
	[ProtoInclude(105, typeof(HealthModifier))]
	public class Modifier
	{
		/// <summary>
		/// Fixed bounds and value. Floats default to 0, so a modifier read from data that omits one
		/// of them gets 0 there.
		/// </summary>
		[SerializeField]
		private float min;

		[SerializeField]
		private float max;

		[SerializeField]
		private float current;

		[SerializeField]
		private float percentCurrent;

		[SerializeField]
		private float percentMax;

		/// <summary>
		/// Names of the target values that the percents refer to; null when unset.
		/// </summary>
		[SerializeField]
		private string targetCurrent;

		[SerializeField]
		private string targetMax;

		[ProtoMember(1)]
		public float Min
		{
			get { return min; }
			set { min = value; }
		}

		[ProtoMember(2)]
		public float Max
		{
			get { return max; }
			set { max = value; }
		}

		[ProtoMember(3)]
		public float Current
		{
			get { return current; }
			set { current = value; }
		}

		[ProtoMember(4)]
		public float PercentCurrent
		{
			get { return percentCurrent; }
			set { percentCurrent = value; }
		}

		[ProtoMember(5)]
		public float PercentMax
		{
			get { return percentMax; }
			set { percentMax = value; }
		}

		[ProtoMember(6)]
		public string TargetCurrent
		{
			get { return targetCurrent; }
			set { targetCurrent = value; }
		}

		[ProtoMember(7)]
		public string TargetMax
		{
			get { return targetMax; }
			set { targetMax = value; }
		}
	}
}
