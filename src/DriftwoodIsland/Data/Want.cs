using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A rule of the cookbook: when one of its triggers happens and its check holds, its gain is given.
	/// Its amount counts how often it may still be given (unlimited for count="infinite").
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Want : Base
	{
		[SerializeField]
		private Amount amount;

		[SerializeField]
		private string content;

		[SerializeField]
		private int version;

		[ProtoMember(1, AsReference = true)]
		public Amount Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[ProtoMember(2)]
		public string Content
		{
			get { return content; }
			set { content = value; }
		}

		[ProtoMember(3)]
		public int Version
		{
			get { return version; }
			set { version = value; }
		}
	}
}
