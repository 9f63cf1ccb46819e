using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The version, revision and tag of a cookbook (the content element of its xml).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class CookBookVersion
	{
		[SerializeField]
		private int version;

		[SerializeField]
		private int revision;

		[SerializeField]
		private string tag;

		[ProtoMember(1)]
		public int Version
		{
			get { return version; }
			set { version = value; }
		}

		[ProtoMember(2)]
		public int Revision
		{
			get { return revision; }
			set { revision = value; }
		}

		[ProtoMember(3)]
		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}
	}
}
