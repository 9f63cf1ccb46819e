// Stands in for the Unity engine (part: the player loop's entry point: frames, time, scenes, folders, reset).
// This is not an engine type: the player program and the tests drive the stand-in through it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		internal sealed class SceneRecord
		{
			public int handle;
			public string name;
			public bool isLoaded;
			public readonly List<Transform> roots = new List<Transform>();
		}

		internal static readonly List<SceneRecord> scenes = new List<SceneRecord>();
		internal static readonly List<Transform> assetRoots = new List<Transform>();
		private static int activeScene;
		private static int loadingScene;
		private static int lastSceneHandle;
		internal const int DontDestroyHandle = -1;

		private static string dataFolder;
		private static string resourcesFolder;

		static Engine() { ResetScenes(); }

		/// <summary>Length of one frame used by Run/RunUntil (seconds of unscaled time).</summary>
		public static float FrameDelta { get; set; } = 1f / 30f;

		/// <summary>How deep serialized-reference placeholders are made below a component (see Placeholders).</summary>
		public static int PlaceholderDepth { get; set; } = 8;

		/// <summary>Called by SceneManager.LoadSceneAsync (when it completes) and LoadScene with the scene name; it creates that
		/// scene's root objects (new GameObjects made during the call belong to that scene). After it returns the scene counts
		/// as loaded (SceneManager.GetSceneByName(name).isLoaded).</summary>
		public static Action<string> SceneLoader { get; set; }

		/// <summary>Asked for a prefab that Resources has no file for (path without extension); may return an asset made
		/// with CreateAsset and filled with components, or null for a blank placeholder named after the path.</summary>
		public static Func<string, GameObject> PrefabFactory { get; set; }

		/// <summary>Raised for each Debug message after it is written to standard output (type and text; exceptions with their stack).</summary>
		public static event Action<LogType, string> LogReceived;

		internal static void RaiseLog(LogType type, string text) => LogReceived?.Invoke(type, text);

		/// <summary>Set when the game calls Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Folder of PlayerPrefs (file "playerprefs.json") and Application.persistentDataPath. Default: a fresh temp folder.</summary>
		public static string DataFolder
		{
			get
			{
				if (dataFolder == null) DataFolder = NewTempFolder();
				return dataFolder;
			}
			set
			{
				dataFolder = Path.GetFullPath(value);
				Directory.CreateDirectory(dataFolder);
				PlayerPrefs.Load(Path.Combine(dataFolder, "playerprefs.json"));
			}
		}

		/// <summary>The folder that stands for the player's one network (the title server's files): while it is there,
		/// Application.internetReachability answers reachable, else not reachable. Reset clears it (no network).</summary>
		public static string NetworkFolder { get; set; }

		/// <summary>Folder that Resources.Load reads. Default: the repository's src/Resources, found upwards from the program's folder.</summary>
		public static string ResourcesFolder
		{
			get
			{
				if (resourcesFolder == null) resourcesFolder = FindResources() ?? Path.Combine(AppContext.BaseDirectory, "Resources");
				return resourcesFolder;
			}
			set { resourcesFolder = value == null ? null : Path.GetFullPath(value); Resources.ClearCache(); }
		}

		/// <summary>Runs one frame: time advances by deltaSeconds (scaled by Time.timeScale for game time), then
		/// Start, Update, coroutines, LateUpdate, end-of-frame coroutines and pending Destroy.</summary>
		public static void Frame(float deltaSeconds) => Loop.Frame(deltaSeconds);

		/// <summary>Runs frames of FrameDelta until the given seconds of unscaled time have passed.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameDelta - 1e-4));
			float delta = seconds / frames;
			for (int i = 0; i < frames && !QuitRequested; i++) Frame(delta);
		}

		/// <summary>Runs frames of FrameDelta until condition holds or maxSeconds have passed; returns the condition.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float left = maxSeconds;
			while (!condition())
			{
				if (left <= 0f || QuitRequested) return false;
				Frame(FrameDelta);
				left -= FrameDelta;
			}
			return true;
		}

		/// <summary>Destroys every object and asset (OnDisable/OnDestroy run), stops coroutines, resets time (timeScale 1,
		/// frame 0), the scenes and the Resources cache; PlayerPrefs memory is cleared and the data folder becomes a fresh
		/// temp folder (or the given one, whose PlayerPrefs file is read). The hooks and the Resources folder stay.</summary>
		public static void Reset(string newDataFolder = null)
		{
			foreach (SceneRecord s in scenes.ToArray())
				foreach (Transform t in s.roots.ToArray()) Lifecycle.DestroyNow(t.gameObject);
			foreach (Transform t in assetRoots.ToArray()) Lifecycle.DestroyNow(t.gameObject);
			Loop.Clear();
			Coroutines.Clear();
			Time.Reset();
			ResetScenes();
			Resources.ClearCache();
			QuitRequested = false;
			NetworkFolder = null;
			DataFolder = newDataFolder ?? NewTempFolder();
		}

		/// <summary>The root objects of the loaded scenes (DontDestroyOnLoad ones last), in sibling order.</summary>
		public static List<GameObject> Roots()
		{
			List<GameObject> result = new List<GameObject>();
			foreach (SceneRecord s in scenes)
				if (s.handle != DontDestroyHandle)
					foreach (Transform t in s.roots) result.Add(t.gameObject);
			foreach (Transform t in Scene(DontDestroyHandle).roots) result.Add(t.gameObject);
			return result;
		}

		/// <summary>Makes a GameObject that is an asset (a prefab): in no scene, running no callbacks until instantiated.</summary>
		public static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name, true);
			assetRoots.Add(go.transform);
			return go;
		}

		/// <summary>Wires a call into the event as a scene or prefab holds it (a persistent call): Instantiate keeps it,
		/// on the copy of the call's target.</summary>
		public static void AddPersistentListener(Events.UnityEvent unityEvent, Events.UnityAction call) => unityEvent.AddPersistent(call);

		/// <summary>Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active behaviour.</summary>
		public static void Pause(bool paused)
		{
			Lifecycle.Broadcast("OnApplicationPause", paused);
			Lifecycle.Broadcast("OnApplicationFocus", !paused);
		}

		/// <summary>Sends OnApplicationQuit to every active behaviour and sets QuitRequested.</summary>
		public static void Quit()
		{
			Lifecycle.Broadcast("OnApplicationQuit", null);
			QuitRequested = true;
		}

		private static string NewTempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "driftwood-data-" + Guid.NewGuid().ToString("N").Substring(0, 12));
			Directory.CreateDirectory(path);
			return path;
		}

		private static string FindResources()
		{
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			{
				string candidate = Path.Combine(d.FullName, "src", "Resources");
				if (Directory.Exists(candidate)) return candidate;
			}
			return null;
		}

		// ---- scenes and roots ----

		private static void ResetScenes()
		{
			scenes.Clear();
			assetRoots.Clear();
			lastSceneHandle = 0;
			loadingScene = 0;
			scenes.Add(new SceneRecord { handle = DontDestroyHandle, name = "DontDestroyOnLoad", isLoaded = true });
			SceneRecord first = new SceneRecord { handle = ++lastSceneHandle, name = string.Empty, isLoaded = true };
			scenes.Add(first);
			activeScene = first.handle;
		}

		internal static int ActiveSceneHandle => loadingScene != 0 ? loadingScene : activeScene;

		internal static SceneRecord Scene(int handle)
		{
			foreach (SceneRecord s in scenes)
				if (s.handle == handle) return s;
			return null;
		}

		internal static SceneRecord SceneByName(string name)
		{
			foreach (SceneRecord s in scenes)
				if (s.handle != DontDestroyHandle && s.name == name) return s;
			return null;
		}

		/// <summary>Loads a scene now through the SceneLoader hook (what SceneManager.LoadSceneAsync does when it completes).
		/// Single mode (additive false) first destroys the other scenes' root objects, DontDestroyOnLoad ones excepted.</summary>
		public static void LoadScene(string name, bool additive = false)
		{
			if (!additive)
			{
				foreach (SceneRecord s in scenes.ToArray())
				{
					if (s.handle == DontDestroyHandle) continue;
					foreach (Transform t in s.roots.ToArray()) Lifecycle.DestroyNow(t.gameObject);
					scenes.Remove(s);
				}
			}
			SceneRecord record = new SceneRecord { handle = ++lastSceneHandle, name = name };
			scenes.Add(record);
			if (!additive) activeScene = record.handle;
			int previous = loadingScene;
			loadingScene = record.handle;
			try
			{
				SceneLoader?.Invoke(name);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				loadingScene = previous;
			}
			record.isLoaded = true;
		}

		internal static void AddRoot(GameObject go)
		{
			SceneRecord s = Scene(go.sceneHandle) ?? Scene(activeScene);
			go.sceneHandle = s.handle;
			s.roots.Add(go.rectTransform);
		}

		internal static List<Transform> RootsOf(Transform t)
		{
			if (t.owner.isAsset) return assetRoots;
			return (Scene(t.owner.sceneHandle) ?? Scene(activeScene)).roots;
		}

		internal static void Reparent(Transform t, Transform p)
		{
			GameObject go = t.owner;
			bool wasAsset = t.root.owner.isAsset;
			int scene = t.root.owner.sceneHandle;
			if (t.parentTransform != null) t.parentTransform.children.Remove(t);
			else RootsOf(t).Remove(t);
			t.parentTransform = p;
			if (p != null)
			{
				p.children.Add(t);
				go.isAsset = false;
			}
			else
			{
				go.isAsset = wasAsset;
				go.sceneHandle = scene;
				RootsOf(t).Add(t);
			}
			Lifecycle.Refresh(go);
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			Transform root = go.transform.root;
			if (root.owner.isAsset || root.owner.sceneHandle == DontDestroyHandle) return;
			RootsOf(root).Remove(root);
			root.owner.sceneHandle = DontDestroyHandle;
			Scene(DontDestroyHandle).roots.Add(root);
		}

		// Every component of the given type on active objects of the loaded scenes.
		internal static IEnumerable<Component> FindLive(Type type)
		{
			foreach (SceneRecord s in scenes.ToArray())
				foreach (Transform t in s.roots.ToArray())
				{
					List<Component> found = new List<Component>();
					GameObject.Collect(t.owner, found, false);
					foreach (Component c in found)
						if (type.IsInstanceOfType(c)) yield return c;
				}
		}

		// ---- entry points used by the engine types ----

		internal static Component AddComponent(GameObject go, Type type, List<Object> chain) => Lifecycle.AddComponent(go, type, chain);

		internal static void Refresh(GameObject go) => Lifecycle.Refresh(go);

		internal static void RefreshBehaviour(MonoBehaviour mb) => Lifecycle.RefreshBehaviour(mb);

		internal static void ScheduleDestroy(Object obj, float delay) => Loop.ScheduleDestroy(obj, delay);

		internal static void DestroyNow(Object obj) => Lifecycle.DestroyNow(obj);

		internal static void SendMessage(GameObject go, string methodName) => Lifecycle.SendMessage(go, methodName, null);
	}
}
