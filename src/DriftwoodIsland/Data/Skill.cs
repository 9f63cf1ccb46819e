using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A person's skill of one type; tools and hats may raise it over its max.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Skill : Amount
	{
		[SerializeField]
		private SkillType type;

		[SerializeField]
		private bool isHidden;

		[ProtoMember(1)]
		public SkillType Type
		{
			get { return type; }
			set { type = value; }
		}

		[ProtoMember(2)]
		public bool IsHidden
		{
			get { return isHidden; }
			set { isHidden = value; }
		}
	}
}
