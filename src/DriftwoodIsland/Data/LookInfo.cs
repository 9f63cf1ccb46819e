/*
 * Five sprite ids for a person's figure, saved with protobuf-net under tags 1 to 5; any id left
 * unset stays null.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The sprite ids that a person's figure is put together from.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class LookInfo
	{
		[SerializeField]
		private string bodyIconId;

		[SerializeField]
		private string headIconId;

		[SerializeField]
		private string hairIconId;

		/// <summary>
		/// The arm has two sprite ids, one for equipped and one for not equipped. Saves mark each
		/// by its tag number, so renaming a member keeps old saves readable while renumbering it
		/// does not.
		/// </summary>
		[SerializeField]
		private string armEquipedIconId;

		[SerializeField]
		private string armNotEquipedIconId;

		[ProtoMember(1)]
		public string BodyIconId
		{
			get { return bodyIconId; }
			set { bodyIconId = value; }
		}

		[ProtoMember(2)]
		public string HeadIconId
		{
			get { return headIconId; }
			set { headIconId = value; }
		}

		[ProtoMember(3)]
		public string HairIconId
		{
			get { return hairIconId; }
			set { hairIconId = value; }
		}

		[ProtoMember(4)]
		public string ArmEquipedIconId
		{
			get { return armEquipedIconId; }
			set { armEquipedIconId = value; }
		}

		[ProtoMember(5)]
		public string ArmNotEquipedIconId
		{
			get { return armNotEquipedIconId; }
			set { armNotEquipedIconId = value; }
		}
	}
}
