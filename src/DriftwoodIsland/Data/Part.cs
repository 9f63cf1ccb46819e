using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A part that searches find and builds need; refinements are parts made from parts.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Part : Item
	{
		[SerializeField]
		private PartType type;

		[ProtoMember(1)]
		public PartType Type
		{
			get { return type; }
			set { type = value; }
		}
	}
}
