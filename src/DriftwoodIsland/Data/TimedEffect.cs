using System;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An effect that lasts from EffectStart to EffectEnd, then cools down from CooldownStart to CooldownEnd (times on the game's clock).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class TimedEffect
	{
		[SerializeField]
		private DateTime effectStart;

		[SerializeField]
		private DateTime effectEnd;

		[SerializeField]
		private DateTime cooldownStart;

		[SerializeField]
		private DateTime cooldownEnd;

		[ProtoMember(1)]
		public DateTime EffectStart
		{
			get { return effectStart; }
			set { effectStart = value; }
		}

		[ProtoMember(2)]
		public DateTime EffectEnd
		{
			get { return effectEnd; }
			set { effectEnd = value; }
		}

		[ProtoMember(3)]
		public DateTime CooldownStart
		{
			get { return cooldownStart; }
			set { cooldownStart = value; }
		}

		[ProtoMember(4)]
		public DateTime CooldownEnd
		{
			get { return cooldownEnd; }
			set { cooldownEnd = value; }
		}
	}
}
