// Part of the player (the start): names objects of the loaded scenes by hierarchy path, as the commands use them.
// "/Root/Child/Leaf" starts at the scene roots (all loaded scenes, DontDestroyOnLoad ones last); a name may end with
// "[n]" to take the n-th (from 0) of same-named siblings. A path without the leading '/' names the first object,
// depth first through the scenes (active ones before inactive ones), whose own path ends with it. A name written
// "<id>" stands for an object with a view of the model of that id (a person, a location, a resource: "<person_eve>").
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace PlayerStandIn
{
	internal static class HierarchyPath
	{
		/// <summary>The object at the path, or null.</summary>
		internal static GameObject Find(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return null;
			path = path.Trim();
			List<GameObject> roots = Engine.Roots();
			if (path.StartsWith("/"))
			{
				string[] parts = Split(path);
				if (parts.Length == 0) return null;
				GameObject current = Pick(roots, parts[0]);
				for (int i = 1; i < parts.Length && current != null; i++)
					current = Pick(Children(current), parts[i]);
				return current;
			}

			string[] tail = Split(path);
			if (tail.Length == 0) return null;
			GameObject inactiveMatch = null;
			foreach (GameObject root in roots)
				foreach (GameObject go in DepthFirst(root))
					if (EndsWith(go, tail))
					{
						if (go.activeInHierarchy) return go;
						if (inactiveMatch == null) inactiveMatch = go;
					}
			return inactiveMatch;
		}

		/// <summary>The full path of an object ("/Root/Child[1]/Leaf").</summary>
		internal static string Of(GameObject go)
		{
			List<string> names = new List<string>();
			for (Transform t = go.transform; t != null; t = t.parent) names.Add(Segment(t.gameObject));
			names.Reverse();
			StringBuilder sb = new StringBuilder();
			foreach (string n in names) sb.Append('/').Append(n);
			return sb.ToString();
		}

		/// <summary>The object's name, with "[n]" when a sibling before it has the same name.</summary>
		internal static string Segment(GameObject go)
		{
			int index = SameNameIndex(go);
			return index == 0 ? go.name : go.name + "[" + index + "]";
		}

		// How many siblings before the object have its name.
		private static int SameNameIndex(GameObject go)
		{
			List<GameObject> siblings = go.transform.parent != null ? Children(go.transform.parent.gameObject) : Engine.Roots();
			int index = 0;
			foreach (GameObject s in siblings)
			{
				if (s == go) break;
				if (s.name == go.name) index++;
			}
			return index;
		}

		internal static List<GameObject> Children(GameObject go)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (Transform child in go.transform) result.Add(child.gameObject);
			return result;
		}

		internal static IEnumerable<GameObject> DepthFirst(GameObject root)
		{
			yield return root;
			foreach (GameObject child in Children(root))
				foreach (GameObject go in DepthFirst(child))
					yield return go;
		}

		/// <summary>The id of the model that a view shows (its public Model property), or null.</summary>
		internal static string ModelId(Component c)
		{
			PropertyInfo p = c.GetType().GetProperty("Model", BindingFlags.Instance | BindingFlags.Public);
			if (p == null || p.GetIndexParameters().Length > 0) return null;
			object model;
			try
			{
				model = p.GetValue(c);
			}
			catch (TargetInvocationException)
			{
				return null;
			}
			if (model == null) return null;
			return (model.GetType().GetProperty("Id", BindingFlags.Instance | BindingFlags.Public)?.GetValue(model) ?? model).ToString();
		}

		// Whether the object is a view of the model "<id>".
		private static bool ShowsModel(GameObject go, string segment)
		{
			if (segment.Length < 3 || segment[0] != '<' || segment[segment.Length - 1] != '>') return false;
			string id = segment.Substring(1, segment.Length - 2);
			List<Component> components = new List<Component>();
			go.GetComponents(components);
			foreach (Component c in components)
				if (ModelId(c) == id) return true;
			return false;
		}

		private static string[] Split(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

		private static void Parse(string segment, out string name, out int index)
		{
			name = segment;
			index = 0;
			int open = segment.LastIndexOf('[');
			if (open > 0 && segment.EndsWith("]") && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out int n))
			{
				name = segment.Substring(0, open);
				index = n;
			}
		}

		private static GameObject Pick(List<GameObject> candidates, string segment)
		{
			foreach (GameObject go in candidates)
				if (ShowsModel(go, segment) && go.activeInHierarchy) return go;
			Parse(segment, out string name, out int index);
			foreach (GameObject go in candidates)
				if (go.name == name && index-- == 0) return go;
			// A name that itself ends with "[n]".
			if (name != segment)
				foreach (GameObject go in candidates)
					if (go.name == segment) return go;
			return null;
		}

		private static bool EndsWith(GameObject go, string[] tail)
		{
			Transform t = go.transform;
			for (int i = tail.Length - 1; i >= 0; i--)
			{
				if (t == null) return false;
				Parse(tail[i], out string name, out int index);
				bool indexed = name != tail[i];
				if (t.gameObject.name != tail[i] && !ShowsModel(t.gameObject, tail[i]) && !(indexed && t.gameObject.name == name && SameNameIndex(t.gameObject) == index)) return false;
				t = t.parent;
			}
			return true;
		}
	}
}
