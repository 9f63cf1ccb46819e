/*
 * Keeps a player's world state for two serializers: Unity reads the private fields, and
 * protobuf-net reads the numbered properties, each a plain read/write pass-through to its field.
 * The tracking, effect and board objects are written by reference, so an object reachable from
 * several places in the same stored graph is written once and comes back as one shared instance.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The state of the player's world: when the game started and the time skipped, the features in use,
	/// the speed-up effects running, the pearl level and the labors' offline tracking.
	/// Map and Camp are only read from old save games.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class World
	{
		/// <summary>
		/// Set to the current UTC time when a World is constructed; a value assigned through
		/// GameStart afterwards, as when reading stored data, replaces it.
		/// </summary>
		[SerializeField]
		private DateTime gameStart = DateTime.UtcNow;

		[SerializeField]
		private TimeSpan timeOffset;

		[SerializeField]
		private LaborTracking laborTracking;

		/// <summary>
		/// The three timed effects are independent objects that start null on a World made with
		/// new, so their times must not be read until one has been assigned.
		/// </summary>
		[SerializeField]
		private TimedEffect steamEngineGems;

		[SerializeField]
		private TimedEffect steamEngineAds;

		[SerializeField]
		private TimedEffect bottleEffect;

		/// <summary>
		/// These feature switches are all false on a new World, and each one is stored under its
		/// own member number from 7 to 17.
		/// </summary>
		[SerializeField]
		private bool useParts;

		[SerializeField]
		private bool useHeal;

		[SerializeField]
		private bool usePearls;

		[SerializeField]
		private bool useEssence;

		[SerializeField]
		private bool useNewBuyerPack;

		[SerializeField]
		private bool usePackage;

		[SerializeField]
		private bool useSteamEngine;

		[SerializeField]
		private bool useHunt;

		[SerializeField]
		private bool useGarden;

		[SerializeField]
		private bool usePirates;

		[SerializeField]
		private bool useBottle;

		[SerializeField]
		private int pearlLevel;

		[SerializeField]
		private Map map;

		[SerializeField]
		private Camp camp;

		/// <summary>
		/// Member numbers 1 to 20 are each value's identity in stored data; renumbering or reusing
		/// one would send data written earlier into the wrong property or drop it.
		/// </summary>
		[ProtoMember(1)]
		public DateTime GameStart
		{
			get { return gameStart; }
			set { gameStart = value; }
		}

		[ProtoMember(2)]
		public TimeSpan TimeOffset
		{
			get { return timeOffset; }
			set { timeOffset = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public LaborTracking LaborTracking
		{
			get { return laborTracking; }
			set { laborTracking = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public TimedEffect SteamEngineGems
		{
			get { return steamEngineGems; }
			set { steamEngineGems = value; }
		}

		[ProtoMember(5, AsReference = true)]
		public TimedEffect SteamEngineAds
		{
			get { return steamEngineAds; }
			set { steamEngineAds = value; }
		}

		[ProtoMember(6, AsReference = true)]
		public TimedEffect BottleEffect
		{
			get { return bottleEffect; }
			set { bottleEffect = value; }
		}

		[ProtoMember(7)]
		public bool UseParts
		{
			get { return useParts; }
			set { useParts = value; }
		}

		[ProtoMember(8)]
		public bool UseHeal
		{
			get { return useHeal; }
			set { useHeal = value; }
		}

		[ProtoMember(9)]
		public bool UsePearls
		{
			get { return usePearls; }
			set { usePearls = value; }
		}

		[ProtoMember(10)]
		public bool UseEssence
		{
			get { return useEssence; }
			set { useEssence = value; }
		}

		[ProtoMember(11)]
		public bool UseNewBuyerPack
		{
			get { return useNewBuyerPack; }
			set { useNewBuyerPack = value; }
		}

		[ProtoMember(12)]
		public bool UsePackage
		{
			get { return usePackage; }
			set { usePackage = value; }
		}

		[ProtoMember(13)]
		public bool UseSteamEngine
		{
			get { return useSteamEngine; }
			set { useSteamEngine = value; }
		}

		[ProtoMember(14)]
		public bool UseHunt
		{
			get { return useHunt; }
			set { useHunt = value; }
		}

		[ProtoMember(15)]
		public bool UseGarden
		{
			get { return useGarden; }
			set { useGarden = value; }
		}

		[ProtoMember(16)]
		public bool UsePirates
		{
			get { return usePirates; }
			set { usePirates = value; }
		}

		[ProtoMember(17)]
		public bool UseBottle
		{
			get { return useBottle; }
			set { useBottle = value; }
		}

		[ProtoMember(18)]
		public int PearlLevel
		{
			get { return pearlLevel; }
			set { pearlLevel = value; }
		}

		/// <summary>
		/// Map and Camp are TileLayout subtypes, so their tile values are written through
		/// TileLayout's contract, which places the subtype data under its include tags.
		/// </summary>
		[ProtoMember(19, AsReference = true)]
		public Map Map
		{
			get { return map; }
			set { map = value; }
		}

		[ProtoMember(20, AsReference = true)]
		public Camp Camp
		{
			get { return camp; }
			set { camp = value; }
		}
	}
}
