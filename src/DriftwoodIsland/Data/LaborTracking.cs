using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// What the labors produced while the game was away: from when it counts, and the production to collect.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class LaborTracking
	{
		[SerializeField]
		private DateTime start;

		[SerializeField]
		private List<ItemModifier> production;

		[ProtoMember(1)]
		public DateTime Start
		{
			get { return start; }
			set { start = value; }
		}

		[ProtoMember(2, AsReference = true)]
		public List<ItemModifier> Production
		{
			get { return production; }
			set { production = value; }
		}
	}
}
