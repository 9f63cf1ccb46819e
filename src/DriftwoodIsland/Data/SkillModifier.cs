using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to a person's skill of one type.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class SkillModifier : Modifier
	{
		[SerializeField]
		private SkillType type;

		[ProtoMember(1)]
		public SkillType Type
		{
			get { return type; }
			set { type = value; }
		}
	}
}
