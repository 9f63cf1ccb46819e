using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An explore's search stage: it costs resources and finds the parts listed, each with its chance.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Search : Location
	{
		[SerializeField]
		private List<ItemAmount> parts;

		[ProtoMember(1, AsReference = true)]
		public List<ItemAmount> Parts
		{
			get { return parts; }
			set { parts = value; }
		}
	}
}
