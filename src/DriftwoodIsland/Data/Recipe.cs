using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A cookbook entry kept as its xml (templates and stories are created from it when needed).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Recipe : Base
	{
		[SerializeField]
		private string content;

		[ProtoMember(1)]
		public string Content
		{
			get { return content; }
			set { content = value; }
		}
	}
}
