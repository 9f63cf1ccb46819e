using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A key item that opens content; some keys stay out of the lists.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Key : Item
	{
		[SerializeField]
		private bool visible;

		[ProtoMember(1)]
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
	}
}
