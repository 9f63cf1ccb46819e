/*
 * Save record of one slot with its string Id, numeric SlotId, owner, position and size, written by
 * protobuf-net under tags 1 to 8.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place on the camp or the map that a build or an explore stands on (its owner), with its position and size.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Slot
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private int slotId;

		[SerializeField]
		private IBindable owner;

		[SerializeField]
		private float posX;

		[SerializeField]
		private float posY;

		[SerializeField]
		private float sizeX;

		[SerializeField]
		private float sizeY;

		[SerializeField]
		private Explore legacyExplore;

		[ProtoMember(1)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[ProtoMember(2)]
		public int SlotId
		{
			get { return slotId; }
			set { slotId = value; }
		}

		/// <summary>
		/// The owner is typed by interface, so DynamicType makes protobuf-net store its concrete
		/// type with it. AsReference restores it as the same object that is held elsewhere in the
		/// save.
		/// </summary>
		[ProtoMember(3, AsReference = true, DynamicType = true)]
		public IBindable Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		[ProtoMember(4)]
		public float PosX
		{
			get { return posX; }
			set { posX = value; }
		}

		[ProtoMember(5)]
		public float PosY
		{
			get { return posY; }
			set { posY = value; }
		}

		[ProtoMember(6)]
		public float SizeX
		{
			get { return sizeX; }
			set { sizeX = value; }
		}

		[ProtoMember(7)]
		public float SizeY
		{
			get { return sizeY; }
			set { sizeY = value; }
		}

		/// <summary>
		/// Null unless a save carried an Explore under tag 8.
		/// </summary>
		[ProtoMember(8, AsReference = true)]
		public Explore _LegacyExplore
		{
			get { return legacyExplore; }
			set { legacyExplore = value; }
		}
	}
}
