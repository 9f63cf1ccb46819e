// Part of the player (the start): the scenes of the build, made when the game loads them by name (Engine.SceneLoader),
// as their root objects with the components that the code finds on them. Only the serialized values that the code
// cannot run without are set; every other reference is a blank placeholder. Each root is made inactive, filled, then
// activated, as a loaded scene wakes up with all its references set.
using System;
using System.Collections.Generic;
using System.Reflection;
using DorneVo;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.StandIn;

using static PlayerStandIn.SceneValues;

namespace PlayerStandIn
{
	internal static class GameScenes
	{
		/// <summary>The first scene of the build: the game scene, whose DataLoader loads the Loader scene.</summary>
		internal const string First = "Game";

		/// <summary>Loader's level name: the prefix of the save folder.</summary>
		private const string LevelName = "DriftwoodIsland";

		/// <summary>The prefabs that need more than a blank object with their component (Engine.PrefabFactory): a prefab
		/// named after a view of the game (or after it without "View") that the code takes other components from. Null:
		/// a blank prefab.</summary>
		internal static GameObject Prefab(string path)
		{
			GameObject garden = GardenPrefabs.Prefab(path);
			if (garden != null) return garden;
			GameObject isle = EventScenes.Prefab(path);
			if (isle != null) return isle;
			if (path == "LogbookChoiceButton") return StoryScenes.ChoiceButton();
			Type type = GameComponent(path) ?? GameComponent(path + "View");
			if (type == null) return null;
			GameObject prefab = null;
			foreach ((Type view, Action<Component> fill) in PrefabParts)
			{
				if (!view.IsAssignableFrom(type)) continue;
				if (prefab == null) prefab = Engine.CreateAsset(path);
				fill(prefab.GetComponent(type) ?? prefab.AddComponent(type));
			}
			return prefab;
		}

		// What the views' prefabs hold besides the view and the blank references: the components that the code takes
		// from the view's own object or from the objects its references point to.
		private static readonly (Type, Action<Component>)[] PrefabParts =
		{
			(typeof(ExploreView), v => RefObject(v, "tagHolder").AddComponent<CanvasGroup>()),   // faded by SetToNormal
			(typeof(ForageView), v => v.gameObject.AddComponent<UnityEngine.UI.Button>()),      // Init listens to it
			(typeof(LaborView), v => v.gameObject.AddComponent<UnityEngine.UI.Button>()),
			(typeof(CampItemView), v => v.gameObject.AddComponent<AnimationView>()),            // the campfire's animation
			(typeof(PersonShopItemView), v => RefObject(v, "sizeReference").AddComponent<UnityEngine.UI.Image>()),
			(typeof(ToyShopItemView), v => RefObject(v, "sizeReference").AddComponent<UnityEngine.UI.Image>()),
			(typeof(EssenceShopItemView), v => RefObject(v, "sizeReference").AddComponent<UnityEngine.UI.Image>()),
			(typeof(LogbookViewItemLocation), v => RefObject(v, "image").AddComponent<UnityEngine.UI.LayoutElement>()), // sized to its icon
			(typeof(HuntItemView), v => StoryScenes.HuntItem((HuntItemView)v)),                   // the timer's font, the flames' frames
			(typeof(GardenAnimation), v => { }),                                                  // the map's garden and fight stories (ExploreView)
			(typeof(EnemyAnimation), v => { }),
		};

		private static GameObject RefObject(Component owner, string field) => Get(owner, field).gameObject;

		// The game's component type of that simple name, if any.
		private static Type GameComponent(string name)
		{
			if (gameComponents == null)
			{
				gameComponents = new Dictionary<string, Type>();
				foreach (Type t in typeof(Game).Assembly.GetTypes())
					if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition) gameComponents[t.Name] = t;
			}
			gameComponents.TryGetValue(name, out Type type);
			return type;
		}

		private static Dictionary<string, Type> gameComponents;

		internal static void Load(string scene)
		{
			switch (scene)
			{
				case First:
					GameScene();
					break;
				case "Loader":
					LoaderScene();
					break;
				case "Intro":
					Activate(Root("Intro", typeof(Intro)));
					break;
				default:
					Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings.");
					break;
			}
		}

		// The game scene: DataLoader (with the included cookbook), Game with its views and the location managers, and
		// the scene's single views and managers that the code reaches through their static instance.
		private static void GameScene()
		{
			GameObject dataLoader = Root("DataLoader", typeof(DataLoader));
			Set(dataLoader.GetComponent<DataLoader>(), "_includedSourceData", IncludedCookBook.Create());

			GameObject game = Root("Game", typeof(Game), typeof(ExploreManager), typeof(ForageManager), typeof(BuildManager),
				typeof(LaborManager), typeof(RehabManager));
			Game g = game.GetComponent<Game>();
			// The group views: the cookbook group each lists, and the pool name of its items (the items' component);
			// the gems use the resources' item view.
			Group(Get(g, "exploreView"), "explore", "ExploreView");
			Group(Get(g, "forageView"), "forage", "ForageView");
			Group(Get(g, "buildView"), "build", "BuildView");
			Group(Get(g, "laborView"), "labor", "LaborView");
			Group(Get(g, "campView"), "build", "CampItemView");
			Group(Get(g, "partsView"), "part", "PartView");
			Group(Get(g, "resourcesView"), "resource", "ResourceView");
			Set(Get(g, "resourcesView"), "groupViewNameGems", "ResourceView");
			// The people's cards sit in the middle of the screen with the four dials anchored to its edges, as Game's drop
			// logic reads a throw: explore above, build below, forage to the left, labor to the right. The dials move
			// from their edge when they open and close.
			((RectTransform)game.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			Place(Get(g, "exploreView"), 0.5f, 1f);
			Place(Get(g, "buildView"), 0.5f, 0f);
			Place(Get(g, "forageView"), 0f, 0.5f);
			Place(Get(g, "laborView"), 1f, 0.5f);
			// The horizontal dials' canvases are drawn by cameras of their own, which move as the dials open.
			foreach (string dial in new[] { "forageView", "laborView" })
			{
				GameObject camera = new GameObject("dialCamera");
				camera.transform.SetParent(Get(g, dial).transform, false);
				((Canvas)Get(Get(g, dial), "canvas")).worldCamera = camera.AddComponent<Camera>();
			}
			// The build dial's category tabs sit in its toggle group: one tab is on at a time.
			UnityEngine.UI.ToggleGroup buildTabs = (UnityEngine.UI.ToggleGroup)Get(Get(g, "buildView"), "toggleGroup");
			foreach (string category in new[] { "buildingsCategory", "itemsCategory", "huntCategory", "pirateCategory" })
				((BuildCategoryView)Get(Get(g, "buildView"), category)).Tab.Toggle.group = buildTabs;
			// What the code takes from the views' objects: the map's terrain texture (its size places the map), the
			// rehab view's ScrollRect, the main camera by its tag (the map's and the build dial's cameras take its place
			// while they are open, Camera.main with them).
			((UnityEngine.UI.RawImage)Get(Get(g, "exploreView"), "terrain")).texture = new Texture2D(1, 1) { name = "terrain" };
			Component rehab = Get(g, "rehabView");
			rehab.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
			// The rehab card's parts sit in the rehab view's container, which is hidden while nobody heals.
			Transform rehabCard = Get(rehab, "containerTransform").transform;
			foreach (string part in new[] { "timeStatView", "rushButton", "watchAdButton", "watchAdText", "indicator", "back", "personName",
				"characterContainer", "energyView", "skillListView", "tapButton", "personTapButton", "tapText", "timeText" })
				Get(rehab, part).transform.SetParent(rehabCard, false);
			Get(g, "mainCamera").gameObject.tag = "MainCamera";
			foreach (Camera camera in new[] { (Camera)Get(Get(g, "exploreView"), "mapCamera"), (Camera)Get(Get(g, "buildView"), "buildCamera") })
			{
				camera.gameObject.tag = "MainCamera";
				camera.enabled = false;
			}
			// A runtime reference that the scene leaves empty: the card on top is made when the people are loaded.
			None(Get(g, "peopleView"), "topView");
			// The tutorial's steps under its view.
			MiscScenes.Tutorial(Get(g, "tutorialView").transform);

			// The icons: a blank sprite for each icon that the cookbook names.
			GameObject icons = Root("Icons", typeof(Icons));
			List<Sprite> sprites = icons.GetComponent<Icons>().List;
			foreach (string icon in IncludedCookBook.IconNames()) sprites.Add(new Sprite { name = icon });
			// and the birds that the gardens' rewards and the card packs hatch, drawn by their kind (GardenHelper.GenerateBird).
			foreach (string bird in new[] { "bird_explore", "bird_forage", "bird_build", "bird_fight" }) sprites.Add(new Sprite { name = bird });

			// The live events: one asset each, named by the id that the code and the remote settings look them up by;
			// the triggers, named by the live events they follow.
			GameObject liveEvents = Root("LiveEventDispatcher", typeof(LiveEventDispatcher));
			Set(liveEvents.GetComponent<LiveEventDispatcher>(), "m_LiveEvents", new List<LiveEventBase>
			{
				LiveEvent<XmasEvent>("xmas"), LiveEvent<ChristmasEvent>("christmas"), LiveEvent<WinterEvent>("winter"),
				LiveEvent<HalloweenEvent>("halloween_2017"), LiveEvent<DamselLiveEvent>("castle"), LiveEvent<DnLiveEvent>("dn"),
			});
			GameObject liveEventTriggers = Root("LiveEventManager", typeof(LiveEventManager));
			LiveEventManager triggers = liveEventTriggers.GetComponent<LiveEventManager>();
			triggers.xmasLiveEvent.name = "xmas";
			triggers.halloweenLiveEvent.name = "halloween";
			triggers.winterLiveEvent.name = "winter";
			triggers.christmasLiveEvent.name = "christmas";
			triggers.valentinesLiveEvent.name = "valentines";

			// The other single views and managers (XmasButton wakes up after the live events, which it reads).
			List<GameObject> roots = new List<GameObject> { icons, dataLoader, game, liveEvents, liveEventTriggers };
			foreach (Type t in new[]
			{
				typeof(LogbookView), typeof(FightView), typeof(AnimationSequence), typeof(AchievementManager), typeof(PersonManager),
				typeof(StoryManager), typeof(EffectsView), typeof(AdsManager), typeof(XmasButton),
				typeof(WantManager), typeof(ValuePackManager), typeof(PirateManager), typeof(HuntManager), typeof(DamselManager),
				typeof(TempleManager), typeof(GrindManager), typeof(ShareManager), typeof(ABTestManager), typeof(Progress),
				typeof(DialogGarden), typeof(DialogGardenWinter), typeof(GardenButton), typeof(SettingsButton), typeof(PeopleButton),
				typeof(MissingView), typeof(ToastView), typeof(TwiceCheckView), typeof(ConfirmationView), typeof(RecoveryView),
				typeof(PermissionsView), typeof(CardPackView), typeof(CardPackXmasView), typeof(DailyRewardView),
				typeof(BirdCageInfoView), typeof(LaborTrackerView), typeof(ChristmasRewardView), typeof(WinterRewardView),
				typeof(SaveGameManager),
			})
				roots.Add(Root(t.Name, t));
			EventScenes.Managers(roots);
			MiscScenes.Views(roots);
			StoryScenes.Views(roots);

			// One dialog canvas (Game's) for all the scene's dialogs; one live event dispatcher (EventDebug's).
			Share(g.DialogCanvas, roots.ToArray());
			Share(liveEvents.GetComponent<LiveEventDispatcher>(), roots.ToArray());
			// The logbook cuts the icons of explore locations out of the explore map's terrain.
			roots.Find(r => r.name == nameof(LogbookView)).GetComponent<LogbookView>().textureMapReference = (UnityEngine.UI.RawImage)Get(Get(g, "exploreView"), "terrain");

			ShopScenes.Views(g, roots);

			Activate(roots.ToArray());
		}

		// The Loader scene: the loading screen (Loader), and the social connections that the game waits for.
		private static void LoaderScene()
		{
			GameObject loader = Root("Loader", typeof(Loader));
			Loader l = loader.GetComponent<Loader>();
			l.levelName = LevelName;
			Set(l, "scene", First);

			GameObject social = Root("SocialManager", typeof(SocialManager), typeof(TalrorixConnection), typeof(PlayfabConnection));
			// The title server's address points at this machine: the folder server/ of the data folder answers what the game asks.
			social.GetComponent<TalrorixConnection>().url = new Uri(Engine.NetworkFolder + "/").AbsoluteUri;

			Activate(loader, social);
		}

		/// <summary>A new inactive root object with the components, in order.</summary>
		private static GameObject Root(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		private static void Activate(params GameObject[] roots)
		{
			// Each root wakes (Awake, OnEnable) before the next one is activated, so while one
			// root wakes, the roots after it are still inactive and FindObjectOfType misses them.
			// Unity creates all of a loaded scene's objects before waking any of them, so order
			// the roots so that a reader comes after what it reads.
			foreach (GameObject go in roots) go.SetActive(true);
		}

		private static T LiveEvent<T>(string id) where T : LiveEventBase
		{
			T liveEvent = ScriptableObject.CreateInstance<T>();
			liveEvent.name = typeof(T).Name;
			Set(liveEvent, "m_Id", id);
			EventScenes.Asset(liveEvent);
			return liveEvent;
		}

		private static void Place(Component view, float x, float y) => ((RectTransform)view.transform).anchorMin = ((RectTransform)view.transform).anchorMax = new Vector2(x, y);

		/// <summary>Leaves a reference empty (as the scene does), dropping the placeholder made for it.</summary>
		private static void None(Component owner, string field)
		{
			Component placeholder = Get(owner, field);
			Set(owner, field, null);
			if (placeholder != null) UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
		}

		/// <summary>Points every serialized reference of the shared object's type under the roots at the shared object,
		/// dropping the placeholders made for them.</summary>
		private static void Share(Component shared, params GameObject[] roots)
		{
			Type type = shared.GetType();
			foreach (GameObject root in roots)
				foreach (GameObject go in HierarchyPath.DepthFirst(root))
				foreach (Component owner in Components(go))
					for (Type t = owner.GetType(); t != null && t.Assembly == type.Assembly; t = t.BaseType)
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (f.FieldType != type || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
							Component other = (Component)f.GetValue(owner);
							if (other == null || other == shared) continue;
							f.SetValue(owner, shared);
							if (other.transform.parent == owner.transform) UnityEngine.Object.DestroyImmediate(other.gameObject);
						}
		}

		private static List<Component> Components(GameObject go)
		{
			List<Component> list = new List<Component>();
			go.GetComponents(list);
			return list;
		}

		private static void Group(Component view, string groupId, string itemName)
		{
			Set(view, "groupId", groupId);
			Set(view, "groupViewName", itemName);
		}
	}
}
