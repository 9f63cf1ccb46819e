/*
 * Central store for the running game: a lazily created single instance owns the factory, game
 * data, cookbook of wants, save/load helper, icon sprites and completed triggers, and static
 * accessors reach it. Wants sit in CookBook.Wants under integer keys, indexed by trigger string
 * both ways; removing a want's triggers moves its id into CompletedTriggers, which the energy and
 * skill upgrade queries read back for fully built builds. Assigning GameData runs an upgrade or
 * registers wants, then localizes, under a lock shared with the settings accessors and
 * GetGameData. Icon lookups try a flavored sprite name before the plain one.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	public partial class Collection
	{
		/// <summary>
		/// Created on the first read of Instance; World and Tutorial read this field directly and
		/// return null rather than creating it.
		/// </summary>
		private static Collection instance;

		private bool isUpgrading = false;
		private bool isGameDataLoaded = false;
		private bool isCookBookLoaded = false;
		/// <summary>
		/// Read by the GameData setter to choose Factory.Upgrade over want registration; the setter
		/// clears it and isUpgrading after either path.
		/// </summary>
		private bool doUpgrade = false;
		private bool isNewGame = false;
		private bool isCreatingCookbok = false;
		/// <summary>
		/// Suffix tried first in icon lookups, joined to the icon id with an underscore.
		/// </summary>
		private string flavor;
		
		SaveLoad _saveLoad = null;

		private Factory _factory = null;
		private GameData _gameData = null;
		private CookBook _cookBook = null;
		
		// ICONS
		private Dictionary<string, Sprite> _sprites = null;

		/// <summary>
		/// Maps a trigger string to the want ids whose triggers were removed while registered under
		/// it; filled by RemoveTriggers and cleared whenever a new CookBook is set.
		/// </summary>
		private Dictionary<string, List<int>> _completedTriggers = null;

		/// <summary>
		/// Allocates every store so the accessors can dereference these fields without null checks;
		/// sprites stay empty until the Instance getter loads icons.
		/// </summary>
		public Collection ()
		{
			_factory = new Factory ();
			_gameData = new GameData ();
			_cookBook = new CookBook ();
			_saveLoad = new SaveLoad();
			
			_gameData = new GameData ();
			_cookBook = new CookBook ();
			
			_sprites = new Dictionary<string, Sprite>();

			_completedTriggers = new Dictionary<string, List<int>>();
		}

		/// <summary>
		/// Setting a new flavor refreshes the people view when a game and that view exist, so it
		/// redraws with the new value.
		/// </summary>
		public static string Flavor
		{
			get
			{
				return Instance.flavor;
			}
			set
			{
				Instance.flavor = value;
				if (Game.Instance != null && Game.PeopleView != null)
				{
					Game.PeopleView.Refresh();
				}
			}
		}
		
		public static bool IsUpgrading
		{
			get
			{
				return Instance.isUpgrading;
			}
			set
			{
				Instance.isUpgrading = value;
			}
		}

		public static bool IsCreatingCookbok
		{
			get
			{
				return Instance.isCreatingCookbok;
			}
			set
			{
				Instance.isCreatingCookbok = value;
			}
		}

		public static bool IsNewGame
		{
			get
			{
				return Instance.isNewGame;
			}
			set
			{
				Instance.isNewGame = value;
			}
		}

		public static bool DoUpgrade
		{
			get
			{
				return Instance.doUpgrade;
			}
			set
			{
				Instance.doUpgrade = value;
			}
		}

		public static bool IsGameDataLoaded
		{
			get
			{
				return Instance.isGameDataLoaded;
			}
			set
			{
				Instance.isGameDataLoaded = value;
			}
		}

		public static bool IsCookBookLoaded
		{
			get
			{
				return Instance.isCookBookLoaded;
			}
			set
			{
				Instance.isCookBookLoaded = value;
			}
		}
		
		/// <summary>
		/// Shared by the GameData accessors, the settings methods and GetGameData, so none of these
		/// run at the same time as another.
		/// </summary>
		private static readonly object locker = new object ();

		/// <summary>
		/// Creates the instance lazily and, while no sprites are cached, loads Icons.instance.List
		/// on each access until that list is available; once any sprite is cached the check stops
		/// firing, unless every entry in the list was null.
		/// </summary>
		public static Collection Instance
		{
			get 
			{
				if (instance == null)
					instance = new Collection ();

				// FIRST TIME AFTER LOAD?
				if (Icons.instance != null && instance._sprites.Count == 0)
				{
					AddIcons (Icons.instance.List);
				}

				return instance;
			}
		}

		public static Factory Factory
		{
			get 
			{
				return Instance._factory;
			}
		}

		public static GameData GameData
		{
			get 
			{
				lock (locker)
				{
					return Instance._gameData;
				}
			}

			// Assigns through the static field, so Instance must already have been created. With
			// DoUpgrade set it marks IsUpgrading and runs Factory.Upgrade; otherwise it registers
			// generated wants, loads the data's wants into the cookbook and cleans up wants.
			// Localization follows either branch, and both flags are reset so the next assignment
			// defaults to the non-upgrade path.
			set 
			{
				lock (locker)
				{
					instance._gameData = value;
					if (DoUpgrade)
					{
						IsUpgrading = true;
						Factory.Upgrade ();
					}
					else
					{
						Factory.RegisterGeneratedWants ();
						Factory.LoadWantsToCookbook (Instance._gameData);
						WantManager.CleanUpWants ();
					}

					Factory.Localize (Instance._gameData);
					DoUpgrade = false;
					IsUpgrading = false;
				}
			}
		}

		/// <summary>
		/// Walks the null chain without touching Instance, so reading it never creates the
		/// singleton or loads icons.
		/// </summary>
		public static World World 
		{
			get
			{
				if (instance == null)
					return null;

				if (instance._gameData == null)
					return null;

				if (instance._gameData.World == null)
					return null;

				return instance._gameData.World;
			}
		}

		/// <summary>
		/// Same null-safe walk as World.
		/// </summary>
		public static Tutorial Tutorial 
		{
			get
			{
				if (instance == null)
					return null;

				if (instance._gameData == null)
					return null;

				if (instance._gameData.Tutorial == null)
					return null;

				return instance._gameData.Tutorial;
			}
		}

		public static CookBook CookBook
		{
			get 
			{
				return Instance._cookBook;
			}
			// Completed trigger lists hold integer keys of the previous cookbook's Wants, so they
			// are cleared before the swap; otherwise GetWant would resolve them against the new
			// book.
			set
			{
				Instance.CompletedTriggers.Clear();
				Instance._cookBook = value;
			}
		}

		public static SaveLoad SaveLoad
		{
			get 
			{
				return Instance._saveLoad;
			}
		}

		public Dictionary<string, List<int>> CompletedTriggers
		{
			get
			{
				return _completedTriggers;
			}
			set
			{
				_completedTriggers = value;
			}
		}

		/// <summary>
		/// Returns null for an empty id, a missing Garden map or an unknown id.
		/// </summary>
		public static string LoadGardenData (string gardenId)
		{
			string result = null;

			if (string.IsNullOrEmpty (gardenId))
				return result;

			if (GameData.Garden == null)
				return result;

			GameData.Garden.TryGetValue (gardenId, out result);
			return result;
		}

		/// <summary>
		/// Creates the Garden map even when the inputs are then rejected. Empty data is ignored, so
		/// this cannot blank out an existing entry; otherwise it inserts or overwrites.
		/// </summary>
		public static void SaveGardenData (string gardenId, string gardenData)
		{
			if (GameData.Garden == null)
				GameData.Garden = new Dictionary <string, string> ();

			if (string.IsNullOrEmpty (gardenId))	
				return;

			if (string.IsNullOrEmpty (gardenData))	
				return;
			
			if (!GameData.Garden.ContainsKey(gardenId))
			{
				GameData.Garden.Add (gardenId, gardenData);
			}
			else
			{
				GameData.Garden[gardenId] = gardenData;
			}
		}

		/// <summary>
		/// Gathers the wants recorded as completed under each fully built build's Id, removes
		/// duplicates so a want reached through two builds counts once, then sums every energy
		/// modifier found in their content into one result. Ids with no want in the cookbook become
		/// null and are skipped.
		/// </summary>
		public static EnergyModifier FindEnergyUpgrades ()
		{
			EnergyModifier result = new EnergyModifier ();

			var builds = GetGroup<Build> ("build", true);

			List<Want> wants = new List<Want> ();

			foreach (var build in builds)
			{
				if (build == null)
				{
					continue;
				}
			
				if (!build.Amount.IsFull ())
					continue;

				List<int> list = null;
				if (Instance.CompletedTriggers.TryGetValue (build.Id, out list))
				{
					List<Want> temp = list.ConvertAll(delegate (int item) { return GetWant (item); });

					wants.AddRange (temp);
				}
			}

			wants = wants.Distinct().ToList();

			foreach (var want in wants)
			{
				if (want == null)
					continue;

				var modList = Gain.FindEnergyModifiers (want.Content);

				// ADD IT
				if (modList != null && modList.Count > 0)
				{
					for (int i = 0; i < modList.Count; i++)
					{
						// Only the max part is accumulated, e.g. two modifiers whose Add().max are
						// 5 and 3 give result.Max 8.
						result.Max += modList[i].Add ().max;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Collects wants exactly as FindEnergyUpgrades does, then folds their skill modifiers into
		/// one entry per SkillType.
		/// </summary>
		public static Dictionary <SkillType, SkillModifier> FindSkillUpgrades ()
		{
			var result = new Dictionary <SkillType, SkillModifier> ();

			var builds = GetGroup<Build> ("build", true);

			List<Want> wants = new List<Want> ();

			foreach (var build in builds)
			{
				if (build == null)
				{
					continue;
				}
			
				if (!build.Amount.IsFull ())
					continue;

				List<int> list = null;
				if (Instance.CompletedTriggers.TryGetValue (build.Id, out list))
				{
					List<Want> temp = list.ConvertAll(delegate (int item) { return GetWant (item); });

					wants.AddRange (temp);
				}
			}
			
			wants = wants.Distinct().ToList();
			
			foreach (var want in wants)
			{
				if (want == null)
					continue;

				var modList = Gain.FindSkillModifiers (want.Content);
				
				// ADD IT
				if (modList != null && modList.Count > 0)
				{
					for (int i = 0; i < modList.Count; i++)
					{
						SkillModifier skillMod = null;

						// The first modifier of a type creates its entry; later ones add to it,
						// e.g. modifiers of one type with Current 2 and 1 give that entry Current
						// 3.
						if (!result.TryGetValue(modList[i].Type, out skillMod))
						{
							skillMod = new SkillModifier ();
							skillMod.Type = modList[i].Type;
							result.Add (modList[i].Type, skillMod);
						}

						skillMod.Current += modList[i].Current;
						skillMod.Max += modList[i].Max;
					}
				}
			}

			return result;
		}

		#region GAMEDATA METHODS

		/// <summary>
		/// Removes obj only when it is found by reference among the Objects values; an object
		/// absent there is left alone.
		/// </summary>
		public static void CleanupObject (Base obj)
		{
			string oKey = null;
			string gKey = null;

			foreach (var item in GameData.Objects)
			{
				if (item.Value == obj)
				{
					oKey = item.Key;
					break;
				}
			}
			
			foreach (var item in GameData.Groups)
			{
				gKey = item.Key;

				foreach (var group in item.Value)
				{
					if (group == obj)
					{
						break;
					}
				}
			}

			if (!string.IsNullOrEmpty(oKey))
			{
				RemoveObject (obj);
			}
		}
		
		#region OBJECTS

		/// <summary>
		/// Dictionary.Add throws on a duplicate Id, and in that case the object never joins its
		/// group.
		/// </summary>
		public static void AddObject (Base obj)
		{
			GameData.Objects.Add (obj.Id, obj);
			
			AddToGroup (obj.Group, obj);
		}

		/// <summary>
		/// Removes the object by Id and drops it from its group; a group emptied this way is
		/// deleted.
		/// </summary>
		public static void RemoveObject (Base obj)
		{
			GameData.Objects.Remove (obj.Id);
			
			RemoveFromGroup (obj.Group, obj);
		}

		public static Base GetObject (string id)
		{
			if (string.IsNullOrEmpty (id))
				return null;
				
			Base result = null;
			GameData.Objects.TryGetValue (id, out result);
			return result;
		}

		#endregion

		#region GROUPS

		/// <summary>
		/// Returns null both when Groups is missing and when no group has this id.
		/// </summary>
		public static List<Base> GetGroup (string id)
		{
			List<Base> result = null;

			if (GameData.Groups != null)
			{
				GameData.Groups.TryGetValue (id, out result);
			}
			
			return result;
		}
		
		private static List<T> AddGroup <T> (string id) where T : Base
		{
			List<T> result = new List <T> ();

			GameData.Groups.Add (id, (result as List<Base>));

			return result;
		}

		private static void RemoveGroup <T> (string id) where T : Base
		{
			GameData.Groups.Remove (id);
		}

		/// <summary>
		/// Creates the group on first use, so a group exists only once it is about to get a member.
		/// </summary>
		private static void AddToGroup <T> (string groupId, T obj) where T : Base
		{
			var list = GetGroup<T> (groupId, false);

			if (list == null)
				list = AddGroup<T> (groupId);
			
			list.Add (obj);
		}

		private static void RemoveFromGroup <T> (string groupId, T obj) where T : Base
		{
			var list = GetGroup<T> (groupId, false);
			list.Remove (obj);

			if (list.Count == 0)
			{
				RemoveGroup<T> (groupId);
			}
		}
		
		#endregion

		#region WANTS

		// ADDS THE WANT TO THE COOKBOOK INCLUDING THE TRIGGERS
		public static void AddWant (Want want)
		{
			// Starts at the current count and steps up to the first free key, e.g. with keys 0, 1
			// and 3 the count is 3, 3 is taken, so the want gets 4. The want must be in Wants
			// before AddTriggers, which reads it back to parse its triggers.
			int wantId = CookBook.Wants.Count;
			
			while (CookBook.Wants.ContainsKey(wantId))
			{
				wantId++;
			}
			CookBook.Wants.Add (wantId, want);

			// Add triggers
			AddTriggers (wantId);
		}


		// REMOVES WANT FROM COOKBOOK INCLUDING TRIGGERS
		public static void RemoveWant (Want want)
		{
			// GetWantId falls back to 0 when the want is not found, so the identity check stops an
			// unknown want from removing whatever sits at key 0.
			int wantId = GetWantId (want);

			if (GetWant (wantId) != want)
				return;

			// Remove triggers
			RemoveTriggers (wantId);

			CookBook.Wants.Remove(wantId);
		}

		/// <summary>
		/// Null if the want's triggers were never added or have already been removed.
		/// </summary>
		public static List<string> GetTriggers (int wantId)
		{
			List<string> result = null;
			CookBook.ReverseTriggers.TryGetValue (wantId, out result);

			return result;
		}

		/// <summary>
		/// Empty list when the id has no want.
		/// </summary>
		private static List<string> GetParsedTriggers (int wantId)
		{
			List<string> result = new List<string> ();

			Want want = null;
			CookBook.Wants.TryGetValue (wantId, out want);

			if (want != null)
			{
				result = Factory.GetParsedTriggersFromWant (want);
			}

			return result;
		}

		/// <summary>
		/// Linear reference search; 0 when absent, which is also a valid key.
		/// </summary>
		public static int GetWantId (Want want)
		{
			int result = 0;

			foreach (var item in CookBook.Wants)
			{
				if (item.Value == want)
				{
					result = item.Key;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Scans all wants for the first with a non-empty matching Id, in dictionary enumeration
		/// order; null when none match.
		/// </summary>
		public static Want GetWant (string id)
		{
			List<Want> items = new List<Want>();
			items = CookBook.Wants.Values.ToList<Want> ();

			var result = items.Find( x => (!string.IsNullOrEmpty(x.Id) && x.Id == id));

			return result;
		}

		public static Want GetWant (int wantId)
		{
			Want result = null;

			CookBook.Wants.TryGetValue(wantId, out result);

			return result;
		}

		/// <summary>
		/// Ids listed under the trigger but no longer in Wants are skipped, so the result can be
		/// shorter than the trigger's list.
		/// </summary>
		public static List<Want> GetWantsFromTrigger (string trigger)
		{
			List<Want> result = new List<Want>();

			List<int> wantIds = new List<int>();

			if (string.IsNullOrEmpty(trigger))
			{
				return result;
			}

			if (CookBook.Triggers.TryGetValue (trigger, out wantIds))
			{
				int count = wantIds.Count;
				for (int i = 0; i < count; i++) {
					Want want = null;
					if (CookBook.Wants.TryGetValue (wantIds [i], out want)) {
						result.Add (want);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike GetWantsFromTrigger, ids without a want add null entries here.
		/// </summary>
		public static List<Want> GetWantsFromCompletedTrigger (string trigger)
		{
			List<Want> result = new List<Want>();

			List<int> wantIds = new List<int>();

			if (instance.CompletedTriggers.TryGetValue (trigger, out wantIds))
			{
				foreach (var wantId in wantIds)
				{
					Want want = GetWant (wantId);
					result.Add (want);
				}
			}

			return result;
		}

		/// <summary>
		/// Registers the want under each parsed trigger, creating lists as needed, then stores the
		/// parsed list as its reverse entry; ReverseTriggers.Add throws if the id already has one,
		/// so triggers must be removed before they are added again.
		/// </summary>
		public static void AddTriggers (int wantId)
		{
			var triggers = GetParsedTriggers (wantId);

			for (int i = 0; i < triggers.Count; i++)
			{
				List<int> list = null;
				if (!CookBook.Triggers.TryGetValue (triggers[i], out list))
				{
					list = new List<int>();
					CookBook.Triggers.Add (triggers[i], list);
				}

				list.Add (wantId);
			}

			CookBook.ReverseTriggers.Add (wantId, triggers);
		}

		/// <summary>
		/// For each trigger still holding the id, moves the id to that trigger's completed list
		/// once and deletes trigger entries left empty, then drops the reverse entry. A missing or
		/// empty reverse entry changes nothing, including the completed lists.
		/// </summary>
		public static void RemoveTriggers (int wantId)
		{
			// TRIGGERS
			var triggers = GetTriggers (wantId);

			if (triggers == null)
				return;

			if (triggers.Count == 0)
				return;

			foreach (var trigger in triggers)
			{
				List<int> list = null;
				
				if (CookBook.Triggers.TryGetValue (trigger, out list))
				{
					if (list.Contains(wantId))
					{
						list.Remove (wantId);

						List<int> completedBuildList = null;

						if (!Instance.CompletedTriggers.TryGetValue (trigger, out completedBuildList))
						{
							completedBuildList = new List<int>();
							Instance.CompletedTriggers.Add (trigger, completedBuildList);
						}

						if (!completedBuildList.Contains(wantId))
						{
							completedBuildList.Add (wantId);
						}
					}

					if (list.Count == 0)
						CookBook.Triggers.Remove (trigger);
				}
			}

			CookBook.ReverseTriggers.Remove (wantId);
		}

		/// <summary>
		/// Counts only wants still present in the cookbook.
		/// </summary>
		public static int WantCount (string id)
		{
			return GetWantsFromTrigger (id).Count;
		}
	
		#endregion

		#region SHOP


		/// <summary>
		/// Dictionary.Add throws on a duplicate shop id.
		/// </summary>
		public static void AddShopItem (ShopItem shopItem)
		{
			CookBook.ShopItems.Add (shopItem.Id, shopItem);
		}

		public static ShopItem GetShopItem (string id)
		{
			ShopItem result = null;
			CookBook.ShopItems.TryGetValue(id, out result);
			
			return result;
		}

		public static List<ShopItem> GetShopItems ()
		{
			List<ShopItem> result = null;

			result = CookBook.ShopItems.Values.ToList();

			return result;
		}

		#endregion

		#region STORY


		/// <summary>
		/// Keeps an existing story for the id and returns false; true only on insertion.
		/// </summary>
		public static bool AddStory (string id, Story story)
		{
			bool result = false;
			if (!GameData.Stories.ContainsKey(id))
			{
				GameData.Stories.Add(id, story);
				result = true;
			}
			return result;
		}

		public static bool RemoveStory (string id)
		{
			bool result = false;
			if (instance._gameData.Stories.ContainsKey(id))
			{
				GameData.Stories.Remove(id);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sorted ascending by Progress; an empty list when Stories is null.
		/// </summary>
		public static List<Story> GetStories ()
		{
			List<Story> result = new List<Story>();

			if (GameData.Stories != null)
			{
				result = GameData.Stories.Values.ToList();
				result = result.OrderBy(x => x.Progress).ToList();
			}

			return result;
		}

		public static int GetStoryCount ()
		{
			int result = 0;

			if (GameData.Stories != null)
			{
				result = GameData.Stories.Count;
			}

			return result;
		}
		#endregion

		#region ICONS

		public enum IconType
		{
			Id,
			Group,
			
		}
		/// <summary>
		/// Tries the flavored key first, e.g. id "hut" with flavor "night" looks up "hut_night" and
		/// falls back to "hut" if that is absent. A null id returns null.
		/// </summary>
		public static Sprite FindIcon (string id, string flavor)
		{
			Sprite result = null;

			if (id == null)
				return result;

			if (!string.IsNullOrEmpty (flavor))
			{
				string id_flavor = string.Format("{0}_{1}", id, flavor);
				if (Instance._sprites.TryGetValue (id_flavor, out result))
				{
					return result;
				}
			}
			
			Instance._sprites.TryGetValue (id, out result);

			return result;
		}

		/// <summary>
		/// A string is first resolved as an object id; when no object matches, or obj is neither a
		/// string nor a Base, the value is used as a raw icon id, which yields null for
		/// non-strings. Items pick their own or their group icon by type; Base kinds other than
		/// Location, Item and Person get null.
		/// </summary>
		public static Sprite GetIcon <T> (T obj, IconType type = IconType.Id)
		{
			Sprite result = null;
			
			Base converted = null;

			if (obj is string)
			{
				converted = GetObject(obj as string);
			}
			else
			{
				converted = obj as Base;
			}

			// SIMPLE ICON
			if (converted == null)
			{
				result = FindIcon (obj as string, Instance.flavor);
			}

			// OBJECT ICON
			else if (converted is Location)
			{
				var location = converted as Location;
				result = FindIcon(location.IconInfo.IconId, Instance.flavor);
			}

			else if (converted is Item)
			{
				var item = converted as Item;
				if
				(
					item == null ||
					item.IconInfo == null
				)
				{
					return null;
				}

				switch (type)
				{
					case IconType.Id:
					{
						result = FindIcon(item.IconInfo.IconId, Instance.flavor);
						break;
					}

					case IconType.Group:
					{
						result = FindIcon(item.IconInfo.GroupIconId, Instance.flavor);
						break;
					}
				}

			}
			else if (converted is Person)
			{
				var person = converted as Person;

				if (person.IconInfo != null)
				{
					result = FindIcon (person.IconInfo.IconId, Instance.flavor);
				}
			}

			return result;
		}

		/// <summary>
		/// Keys sprites by name and skips nulls; with duplicate names the first sprite wins, and
		/// cached names are never replaced.
		/// </summary>
		public static void AddIcons (List<Sprite> list)
		{
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				if (list [i] == null)
					continue;

				if (instance._sprites.ContainsKey (list [i].name))
					continue;

				instance._sprites.Add (list [i].name, list [i]);
			}
		}
		#endregion

		/// <summary>
		/// Null clears the group's selection and a non-null object inserts or replaces it; null
		/// with no existing entry does nothing.
		/// </summary>
		public static void SetSelected <T> (string groupId, T obj) where T : Base
		{
			if (obj == null && GameData.Selected.ContainsKey (groupId))
			{
				GameData.Selected.Remove (groupId);
			}
			else if (obj != null && GameData.Selected.ContainsKey(groupId))
			{
				GameData.Selected[groupId] = obj as Base;
			}
			else if (obj != null)
			{
				GameData.Selected.Add (groupId, obj as Base);
			}
		}

		#region SETTINGS

		/// <summary>
		/// Upserts under the shared lock; like the other settings methods it goes through the
		/// static field, so Instance must already exist.
		/// </summary>
		public static void TrySetString (string key, string value)
		{
			lock (locker)
			{
				string result = null;
				if (instance._gameData.Settings.Strings.TryGetValue (key, out result))
				{
					instance._gameData.Settings.Strings [key] = value;
				}
				else
				{
					instance._gameData.Settings.Strings.Add (key, value);    
				}
			}
		}

		/// <summary>
		/// value is the type default when the key is missing.
		/// </summary>
		public static bool TryGetString (string key, out string value)
		{
			bool result = false;

			lock (locker)
			{
				result = instance._gameData.Settings.Strings.TryGetValue (key, out value);
			}

			return result;
		}

		public static void TryRemoveString (string key)
		{
			lock (locker)
			{
				instance._gameData.Settings.Strings.Remove (key);
			}
		}

		public static void TrySetInt (string key, int value)
		{
			lock (locker)
			{
				int result = 0;
				if (instance._gameData.Settings.Ints.TryGetValue (key, out result))
				{
					instance._gameData.Settings.Ints [key] = value;
				}
				else
				{
					instance._gameData.Settings.Ints.Add (key, value);			
				}
			}
		}

		public static bool TryGetInt (string key, out int value)
		{
			bool result = false;

			lock (locker)
			{
				result = instance._gameData.Settings.Ints.TryGetValue (key, out value);
			}

			return result;
		}

		public static void TryRemoveInt (string key)
		{
			lock (locker)
			{
				instance._gameData.Settings.Ints.Remove (key);
			}
		}
		#endregion

		/// <summary>
		/// Returns SaveLoad.DeepClone of the current data, taken under the lock the GameData setter
		/// holds, so it never captures the data partway through an assignment.
		/// </summary>
		public static GameData GetGameData ()
		{
			GameData result = null;
			lock (locker)
			{
				result = instance._saveLoad.DeepClone (instance._gameData);
			}
			return result;
		}
		
		public static List<LiveEvent> GetLiveEvents ()
		{
			var result = new List<LiveEvent>();
			result = GameData.LiveEvents.Values.ToList ();
			return result;
		}
		
		/// <summary>
		/// Keeps the first event for a key; later ones are dropped without notice.
		/// </summary>
		public static void TryAddLiveEvent (string key, LiveEvent value)
		{
			if (!GameData.LiveEvents.ContainsKey (key))
			{
				GameData.LiveEvents.Add (key, value);
			}
		}
		#endregion

		/// <summary>
		/// Statistics over people from the "person" group that are not sealed and are vanilla.
		/// </summary>
		public static class PeopleHelper
		{
			public static int VanillaPeopleCount ()
			{
				int count = 0;

				Collection.GetGroup<Person> ("person", true).Distinct().ToList().ForEach
				(
					delegate (Person x) 
					{
						if (!x.IsSealed() && x.IsVanilla ())
							count++;
					}	
				);

				return count;
			}

			/// <summary>
			/// Filters first, then removes duplicates, so a person listed in the group twice is
			/// counted once.
			/// </summary>
			public static List <Person> VanillaPeople ()
			{
				var result = new List<Person> ();

				var people = Collection.GetGroup <Person> ("person", true);

				foreach (var item in people)
				{
					if (!item.IsSealed() && item.IsVanilla ())
					{
						result.Add (item);
					}
				}
				
				result = result.Distinct().ToList();

				return result;
			}

			enum AvgValueType
			{
				Current,
				Max
			}

			public static float HpAvgMax ()
			{
				return HpAvg (AvgValueType.Max);
			}
			public static float HpAvgCurrent ()
			{
				return HpAvg (AvgValueType.Current);
			}

			public static float SkillAvgCurrent (SkillType type = SkillType.max)
			{
				return SkillAvg (type, AvgValueType.Current);
			}

			public static float SkillAvgMax (SkillType type = SkillType.max)
			{
				return SkillAvg (type, AvgValueType.Max);
			}
			
			/// <summary>
			/// Averages Energy over vanilla people, skipping Mech instances; with none counted the
			/// result is 0/0, which is NaN for floats.
			/// </summary>
			private static float HpAvg (AvgValueType valueType)
			{
				var people = VanillaPeople ();

				float avg = 0;
				float count = 0;
				
				foreach (var person in people)
				{ 
					if (person is Mech)
						continue;

					switch (valueType)
					{
	 					case AvgValueType.Current:
						 avg += person.Energy.Current;
						 break;

						 case AvgValueType.Max:
						 avg += person.Energy.Max;
						 break;
					}

					count++;
				}
				
				return avg / count;
			}

			/// <summary>
			/// People without the skill are not counted. For Current, tool and hat modifiers of the
			/// same type are subtracted so gear bonuses are excluded, e.g. Current 12 with a tool
			/// +3 and hat +2 contributes 7; Max is used as is.
			/// </summary>
			private static float SkillAvg (SkillType skillType, AvgValueType valueType)
			{
				var people = VanillaPeople ();

				float avg = 0;
				float count = 0;
				
				foreach (var person in people)
				{ 
					if (person is Mech)
						continue;

					var skill = person.FindSkill (skillType);
					if (skill != null)
					{
						switch (valueType)
						{
							case AvgValueType.Current:
							avg += skill.Current;
							// Remove skill values from equipment
							if (person.Equipment != null)
							{
								if (person.Equipment.Tool != null && person.Equipment.Tool.SkillModifiers != null)
								{
									foreach (var skillMod in person.Equipment.Tool.SkillModifiers)
									{
										if (skillMod.Type == skill.Type)
										{
											avg -= skillMod.Current;
										}
									}
								}
								
								if (person.Equipment.Hat != null && person.Equipment.Hat.SkillModifiers != null)
								{
									foreach (var skillMod in person.Equipment.Hat.SkillModifiers)
									{
										if (skillMod.Type == skill.Type)
										{
											avg -= skillMod.Current;
										}
									}
								}
							}

							break;

							case AvgValueType.Max:
							avg += skill.Max;
							break;
						}
						count++;
					}
				}
				
				return avg / count;
			}
		}
	}

}
