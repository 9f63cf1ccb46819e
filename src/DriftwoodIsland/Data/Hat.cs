using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A hat that a person wears; its skill modifiers apply while it is worn.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Hat : Item
	{
		[SerializeField]
		private List<SkillModifier> skillModifiers;

		[SerializeField]
		private ItemLayout layout;

		[ProtoMember(1, AsReference = true)]
		public List<SkillModifier> SkillModifiers
		{
			get { return skillModifiers; }
			set { skillModifiers = value; }
		}

		[ProtoMember(2)]
		public ItemLayout Layout
		{
			get { return layout; }
			set { layout = value; }
		}
	}
}
