using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The ids of an object's icon and of its group's icon.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class IconInfo
	{
		[SerializeField]
		private string iconId;

		[SerializeField]
		private string groupIconId;

		[ProtoMember(1)]
		public string IconId
		{
			get { return iconId; }
			set { iconId = value; }
		}

		[ProtoMember(2)]
		public string GroupIconId
		{
			get { return groupIconId; }
			set { groupIconId = value; }
		}
	}
}
