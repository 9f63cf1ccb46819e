using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The tool and hat that a person wears, and whether the person can wear them.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Equipment
	{
		[SerializeField]
		private bool canEquipTool;

		[SerializeField]
		private bool canEquipHat;

		[SerializeField]
		private Tool tool;

		[SerializeField]
		private Hat hat;

		[ProtoMember(1)]
		public bool CanEquipTool
		{
			get { return canEquipTool; }
			set { canEquipTool = value; }
		}

		[ProtoMember(2)]
		public bool CanEquipHat
		{
			get { return canEquipHat; }
			set { canEquipHat = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public Tool Tool
		{
			get { return tool; }
			set { tool = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public Hat Hat
		{
			get { return hat; }
			set { hat = value; }
		}
	}
}
