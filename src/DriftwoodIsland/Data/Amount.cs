/*
 * Keeps a bounded value for protobuf saving: the raw value, its bounds and its flags are members 1
 * to 7. The clamped Current is worked out on each read and has no member number, so it is never
 * saved. ItemAmount, Energy and Skill are saved through this class as subtypes 100 to 102.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A value between min and max. Current is the raw value clamped to min and max,
	/// unless the amount may overflow or underflow; an unlimited amount has no max.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(ItemAmount))]
	[ProtoInclude(101, typeof(Energy))]
	[ProtoInclude(102, typeof(Skill))]
	public class Amount
	{
		[SerializeField]
		private float min;

		[SerializeField]
		private float max;

		[SerializeField]
		private float rawCurrent;

		[SerializeField]
		private bool unlimited;

		[SerializeField]
		private bool overflow;

		[SerializeField]
		private bool underflow;

		[SerializeField]
		private int sequence;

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
		public float RawCurrent
		{
			get { return rawCurrent; }
			set { rawCurrent = value; }
		}

		[ProtoMember(4)]
		public bool Unlimited
		{
			get { return unlimited; }
			set { unlimited = value; }
		}

		[ProtoMember(5)]
		public bool Overflow
		{
			get { return overflow; }
			set { overflow = value; }
		}

		[ProtoMember(6)]
		public bool Underflow
		{
			get { return underflow; }
			set { underflow = value; }
		}

		[ProtoMember(7)]
		public int Sequence
		{
			get { return sequence; }
			set { sequence = value; }
		}

		public float Current
		{
			get
			{
				// Only the result is clamped, never the stored raw value, so clearing a flag or
				// raising max later brings any kept excess back into Current.
				float result = rawCurrent;

				if (!underflow && result < min)
					result = min;

				// Example: with min 0 and max 10, a raw value of 12 gives 10, or 12 if overflow or
				// unlimited is set; a raw value of −3 gives 0 unless underflow is set. If min
				// exceeds max, this check runs last, so max wins.
				if (!overflow && !unlimited && result > max)
					result = max;

				return result;
			}
		}
	}
}
