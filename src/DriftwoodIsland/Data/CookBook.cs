/*
 * Holds the loaded game content in protobuf-saved collections. Objects are kept by id and appear
 * again in lists by group. Recipes are kept by string id, wants by int key, and Triggers map a
 * string to a list of ints, while ReverseTriggers map the other way, from an int to a list of
 * strings. Every collection, the map and the camp start non-null, so a fresh cookbook can be read
 * without null checks; VersionOverride is the one exception.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The game's content as the cookbook xml makes it: every object by id and by group, the recipes (templates
	/// and stories), the wants and the triggers that start them, the shop items, the start (init) and the map and camp.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class CookBook
	{
		/// <summary>
		/// Version, revision and tag are the same three values that CookBookVersion holds, the type
		/// GameData uses to record which cookbook a save came from.
		/// </summary>
		[SerializeField]
		private int version;

		[SerializeField]
		private int revision;

		[SerializeField]
		private string tag;

		[SerializeField]
		private string init;

		[SerializeField]
		private Dictionary<string, Base> objects = new Dictionary<string, Base>();

		/// <summary>
		/// These lists hold the same Base instances as Objects rather than copies, so a change made
		/// through either is seen through both.
		/// </summary>
		[SerializeField]
		private Dictionary<string, List<Base>> groups = new Dictionary<string, List<Base>>();

		[SerializeField]
		private Dictionary<string, Recipe> recipes = new Dictionary<string, Recipe>();

		[SerializeField]
		private Dictionary<int, Want> wants = new Dictionary<int, Want>();

		[SerializeField]
		private Dictionary<string, List<int>> triggers = new Dictionary<string, List<int>>();

		/// <summary>
		/// This is a separate dictionary from Triggers, so updating one without the other leaves
		/// the two out of step.
		/// </summary>
		[SerializeField]
		private Dictionary<int, List<string>> reverseTriggers = new Dictionary<int, List<string>>();

		[SerializeField]
		private Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();

		/// <summary>
		/// This has no default, unlike Map and Camp, so it is null until something sets it.
		/// </summary>
		[SerializeField]
		private VersionOverride versionOverride;

		[SerializeField]
		private Map map = new Map();

		[SerializeField]
		private Camp camp = new Camp();

		/// <summary>
		/// Saved data is matched to fields by these member numbers, so existing numbers must never
		/// be changed or reused; new members take numbers after 14.
		/// </summary>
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

		[ProtoMember(4)]
		public string Init
		{
			get { return init; }
			set { init = value; }
		}

		[ProtoMember(5)]
		public Dictionary<string, Base> Objects
		{
			get { return objects; }
			set { objects = value; }
		}

		[ProtoMember(6)]
		public Dictionary<string, List<Base>> Groups
		{
			get { return groups; }
			set { groups = value; }
		}

		[ProtoMember(7)]
		public Dictionary<string, Recipe> Recipes
		{
			get { return recipes; }
			set { recipes = value; }
		}

		[ProtoMember(8)]
		public Dictionary<int, Want> Wants
		{
			get { return wants; }
			set { wants = value; }
		}

		[ProtoMember(9)]
		public Dictionary<string, List<int>> Triggers
		{
			get { return triggers; }
			set { triggers = value; }
		}

		[ProtoMember(10)]
		public Dictionary<int, List<string>> ReverseTriggers
		{
			get { return reverseTriggers; }
			set { reverseTriggers = value; }
		}

		[ProtoMember(11)]
		public Dictionary<string, ShopItem> ShopItems
		{
			get { return shopItems; }
			set { shopItems = value; }
		}

		[ProtoMember(12, AsReference = true)]
		public VersionOverride VersionOverride
		{
			get { return versionOverride; }
			set { versionOverride = value; }
		}

		[ProtoMember(13, AsReference = true)]
		public Map Map
		{
			get { return map; }
			set { map = value; }
		}

		[ProtoMember(14, AsReference = true)]
		public Camp Camp
		{
			get { return camp; }
			set { camp = value; }
		}
	}
}
