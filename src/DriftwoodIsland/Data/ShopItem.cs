using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Something the shop sells, in the tab of its type; its xml holds its price and what it gives.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class ShopItem : Base
	{
		[SerializeField]
		private ShopItemType type;

		[SerializeField]
		private string dependency;

		[SerializeField]
		private string content;

		[ProtoMember(1)]
		public ShopItemType Type
		{
			get { return type; }
			set { type = value; }
		}

		[ProtoMember(2)]
		public string Dependency
		{
			get { return dependency; }
			set { dependency = value; }
		}

		[ProtoMember(3)]
		public string Content
		{
			get { return content; }
			set { content = value; }
		}
	}
}
