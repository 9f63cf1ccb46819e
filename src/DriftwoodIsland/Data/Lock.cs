using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An object's lock: how often it has been unlocked.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Lock
	{
		[SerializeField]
		private float count;

		[ProtoMember(1)]
		public float Count
		{
			get { return count; }
			set { count = value; }
		}
	}
}
