// Stands in for the Unity engine (part: Resources: files under the Resources folder, looked up by path without extension).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	// What a path gives, by the type asked for:
	// - TextAsset (and untyped Load): the file's text and bytes; no file: null (untyped: the prefab of that name, below);
	// - GameObject: Engine.PrefabFactory's asset, else a blank prefab (an asset GameObject) named after the path;
	//   a component type: the same prefab's component (a blank prefab gets that component);
	// - Sprite, Texture: a blank one named after the path, file or not;
	// - a ScriptableObject type: a new instance, its fields read as JSON from the file if there is one;
	// - other engine objects (Material, Shader ...): a blank one named after the path.
	// The same path and type give the same object until UnloadAsset or UnloadUnusedAssets (then a load makes it anew).
	public static class Resources
	{
		private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		internal static void ClearCache() => cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			path = path.Replace('\\', '/').Trim('/');
			if (cache.TryGetValue((path, systemTypeInstance), out Object cached) && !Object.IsDead(cached)) return cached;
			Object asset = Make(path, systemTypeInstance);
			if (asset != null) cache[(path, systemTypeInstance)] = asset;
			return asset;
		}

		private static Object Make(string path, Type type)
		{
			string name = Path.GetFileName(path);
			string file = FindFile(path);
			if (type == typeof(Object) || type == typeof(TextAsset))
				return file != null ? new TextAsset(File.ReadAllBytes(file), name) : type == typeof(Object) ? Load(path, typeof(GameObject)) : null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Engine.PrefabFactory?.Invoke(path);
				if (prefab == null) prefab = Engine.CreateAsset(name);
				if (type == typeof(GameObject)) return prefab;
				return prefab.GetComponent(type) ?? prefab.AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				if (file != null) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				else Placeholders.Fill(so, null);
				return so;
			}
			if (type == typeof(Texture)) type = typeof(Texture2D);
			if (type.IsAbstract) return null;
			try
			{
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = name;
				return blank;
			}
			catch (MissingMethodException)
			{
				return null;
			}
		}

		// The file whose path without extension is the given one (exact case first, then any case).
		private static string FindFile(string path)
		{
			string root = Engine.ResourcesFolder;
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			string match = null;
			foreach (string f in Directory.GetFiles(dir))
			{
				string ext = Path.GetExtension(f);
				if (ext == ".meta" || ext == ".cs") continue;
				string bare = Path.GetFileNameWithoutExtension(f);
				if (bare == name) return f;
				if (match == null && string.Equals(bare, name, StringComparison.OrdinalIgnoreCase)) match = f;
			}
			return match;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> result = new List<T>();
			string dir = Path.Combine(Engine.ResourcesFolder, path ?? string.Empty);
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string ext = Path.GetExtension(f);
					if (ext == ".meta" || ext == ".cs") continue;
					string relative = Path.GetRelativePath(Engine.ResourcesFolder, f).Replace('\\', '/');
					if (Load(relative.Substring(0, relative.Length - ext.Length), typeof(T)) is T asset) result.Add(asset);
				}
			// A sprite sheet asked for by name that has no files is one blank sprite named so.
			if (result.Count == 0 && typeof(T) == typeof(Sprite)) result.Add((T)Load(path, typeof(T)));
			return result.ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<(string, Type), Object> pair in new List<KeyValuePair<(string, Type), Object>>(cache))
				if (ReferenceEquals(pair.Value, assetToUnload)) cache.Remove(pair.Key);
		}

		public static AsyncOperation UnloadUnusedAssets() { ClearCache(); return new AsyncOperation(() => true); }
	}
}
