/*
 * Holds a tile board's id, tile size and tile counts for two serializers: Unity reads the private
 * fields, and protobuf-net reads the numbered properties, which pass straight through to those
 * same fields. Map and Camp are written as subtypes under tags 100 and 101.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A board of tiles that slots stand on: the explore map and the camp.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Map))]
	[ProtoInclude(101, typeof(Camp))]
	public class TileLayout
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private int tileWidth;

		[SerializeField]
		private int tileHeight;

		[SerializeField]
		private int numOfHorizontalTiles;

		[SerializeField]
		private int numOfVerticalTiles;

		/// <summary>
		/// Member numbers identify each value in stored data, so changing one breaks reading what
		/// was written before.
		/// </summary>
		[ProtoMember(1)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[ProtoMember(2)]
		public int TileWidth
		{
			get { return tileWidth; }
			set { tileWidth = value; }
		}

		[ProtoMember(3)]
		public int TileHeight
		{
			get { return tileHeight; }
			set { tileHeight = value; }
		}

		[ProtoMember(4)]
		public int NumOfHorizontalTiles
		{
			get { return numOfHorizontalTiles; }
			set { numOfHorizontalTiles = value; }
		}

		[ProtoMember(5)]
		public int NumOfVerticalTiles
		{
			get { return numOfVerticalTiles; }
			set { numOfVerticalTiles = value; }
		}
	}
}
