/*
 * Holds one player's save for protobuf: objects by id and in group lists, running assignments,
 * stories and want amounts by string key, selections by group, live events, achievements, world,
 * tutorial and settings. Each of these sits under a fixed member number. Every member from 1 to 13
 * starts non-null, so a new save can be used before anything is loaded into it.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A save game: the player's objects by id and by group (taken from the cookbook at the start), the work going on,
	/// the stories told, the wants' amounts, the world's state and the settings; the cookbook version it was made with.
	/// Wants, Triggers and Recipes are only read from old save games.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class GameData
	{
		/// <summary>
		/// Groups holds these same instances in lists, so an object removed from one collection
		/// must also be removed from the other, or it stays reachable there.
		/// </summary>
		[SerializeField]
		private Dictionary<string, Base> objects = new Dictionary<string, Base>();

		[SerializeField]
		private Dictionary<string, List<Base>> groups = new Dictionary<string, List<Base>>();

		/// <summary>
		/// These are the same three values that CookBook holds as Version, Revision and Tag.
		/// </summary>
		[SerializeField]
		private CookBookVersion cookBookVersion = new CookBookVersion();

		[SerializeField]
		private World world = new World();

		[SerializeField]
		private Tutorial tutorial = new Tutorial();

		/// <summary>
		/// Each assignment refers to its location and people by reference, so they are written once
		/// along with the objects here and read back as the same instances.
		/// </summary>
		[SerializeField]
		private List<Assignment> assignments = new List<Assignment>();

		[SerializeField]
		private Dictionary<string, Story> stories = new Dictionary<string, Story>();

		/// <summary>
		/// This is keyed by string, unlike the older Wants below, which is keyed by the Want object
		/// itself and holds an int.
		/// </summary>
		[SerializeField]
		private Dictionary<string, Amount> wantAmounts = new Dictionary<string, Amount>();

		/// <summary>
		/// Collection.GetSelected looks up a group id here and casts the result, so it gives null
		/// both when the id is missing and when the stored object is of another type.
		/// </summary>
		[SerializeField]
		private Dictionary<string, Base> selected = new Dictionary<string, Base>();

		[SerializeField]
		private Dictionary<string, string> garden = new Dictionary<string, string>();

		[SerializeField]
		private Settings settings = new Settings();

		[SerializeField]
		private Dictionary<string, LiveEvent> liveEvents = new Dictionary<string, LiveEvent>();

		[SerializeField]
		private List<AchievementInfo> achievements = new List<AchievementInfo>();

		/// <summary>
		/// This and the three fields after it start null, unlike every field above, so any reader
		/// must check them first.
		/// </summary>
		[SerializeField]
		private Dictionary<Want, int> wants;

		[SerializeField]
		private Dictionary<string, List<int>> triggers;

		[SerializeField]
		private Dictionary<string, Recipe> recipes;

		[SerializeField]
		private LegacyGardenData legacyGardenData;

		/// <summary>
		/// Saved files are matched by these member numbers, so existing ones must be kept as they
		/// are, and new members need numbers after 17.
		/// </summary>
		[ProtoMember(1)]
		public Dictionary<string, Base> Objects
		{
			get { return objects; }
			set { objects = value; }
		}

		[ProtoMember(2)]
		public Dictionary<string, List<Base>> Groups
		{
			get { return groups; }
			set { groups = value; }
		}

		[ProtoMember(3, AsReference = true)]
		public CookBookVersion CookBookVersion
		{
			get { return cookBookVersion; }
			set { cookBookVersion = value; }
		}

		[ProtoMember(4, AsReference = true)]
		public World World
		{
			get { return world; }
			set { world = value; }
		}

		[ProtoMember(5, AsReference = true)]
		public Tutorial Tutorial
		{
			get { return tutorial; }
			set { tutorial = value; }
		}

		[ProtoMember(6, AsReference = true)]
		public List<Assignment> Assignments
		{
			get { return assignments; }
			set { assignments = value; }
		}

		[ProtoMember(7)]
		public Dictionary<string, Story> Stories
		{
			get { return stories; }
			set { stories = value; }
		}

		[ProtoMember(8)]
		public Dictionary<string, Amount> WantAmounts
		{
			get { return wantAmounts; }
			set { wantAmounts = value; }
		}

		[ProtoMember(9)]
		public Dictionary<string, Base> Selected
		{
			get { return selected; }
			set { selected = value; }
		}

		[ProtoMember(10)]
		public Dictionary<string, string> Garden
		{
			get { return garden; }
			set { garden = value; }
		}

		[ProtoMember(11, AsReference = true)]
		public Settings Settings
		{
			get { return settings; }
			set { settings = value; }
		}

		[ProtoMember(12)]
		public Dictionary<string, LiveEvent> LiveEvents
		{
			get { return liveEvents; }
			set { liveEvents = value; }
		}

		[ProtoMember(13, AsReference = true)]
		public List<AchievementInfo> Achievements
		{
			get { return achievements; }
			set { achievements = value; }
		}

		[ProtoMember(14)]
		public Dictionary<Want, int> Wants
		{
			get { return wants; }
			set { wants = value; }
		}

		[ProtoMember(15)]
		public Dictionary<string, List<int>> Triggers
		{
			get { return triggers; }
			set { triggers = value; }
		}

		[ProtoMember(16)]
		public Dictionary<string, Recipe> Recipes
		{
			get { return recipes; }
			set { recipes = value; }
		}

		[ProtoMember(17, AsReference = true)]
		public LegacyGardenData _LegacyGardenData
		{
			get { return legacyGardenData; }
			set { legacyGardenData = value; }
		}
	}
}
