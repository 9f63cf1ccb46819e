using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A consumable that changes a person's skills or energy when used.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Buff : Item
	{
		[SerializeField]
		private List<Modifier> modifiers;

		[ProtoMember(1, AsReference = true)]
		public List<Modifier> Modifiers
		{
			get { return modifiers; }
			set { modifiers = value; }
		}
	}
}
