using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The player's place in the tutorial: whether it is running and the index of the step reached.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Tutorial
	{
		[SerializeField]
		private bool enabled;

		[SerializeField]
		private int index;

		[ProtoMember(1)]
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		[ProtoMember(2)]
		public int Index
		{
			get { return index; }
			set { index = value; }
		}
	}
}
