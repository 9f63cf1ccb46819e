using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An addendum's overrides of the game's rules: the steam engine, the half rush cost and the rush type.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class VersionOverride
	{
		[SerializeField]
		private bool useSteamEngine;

		[SerializeField]
		private bool useHalfRushCost;

		[SerializeField]
		private int halfRushCost;

		[SerializeField]
		private RushType rushType;

		[ProtoMember(1)]
		public bool UseSteamEngine
		{
			get { return useSteamEngine; }
			set { useSteamEngine = value; }
		}

		[ProtoMember(2)]
		public bool UseHalfRushCost
		{
			get { return useHalfRushCost; }
			set { useHalfRushCost = value; }
		}

		[ProtoMember(3)]
		public int HalfRushCost
		{
			get { return halfRushCost; }
			set { halfRushCost = value; }
		}

		[ProtoMember(4)]
		public RushType RushType
		{
			get { return rushType; }
			set { rushType = value; }
		}
	}
}
