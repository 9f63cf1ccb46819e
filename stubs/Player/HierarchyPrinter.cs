// Part of the player (the start): what "show" prints: the active objects under a path, one a line, indented by
// depth, each with its components (the engine's Transform left out) and the texts its active Text and TextMeshPro
// components show. Objects whose whole branch holds neither a text nor a component of the game are left out.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace PlayerStandIn
{
	internal static class HierarchyPrinter
	{
		internal static string Print(GameObject start)
		{
			StringBuilder sb = new StringBuilder();
			if (start != null) Print(start, 0, sb, true);
			else
				foreach (GameObject root in Engine.Roots()) Print(root, 0, sb, false);
			return sb.ToString().TrimEnd('\n');
		}

		private static void Print(GameObject go, int depth, StringBuilder sb, bool forced)
		{
			if (!forced && (!go.activeInHierarchy || !Worth(go))) return;
			sb.Append(' ', depth * 2).Append(HierarchyPath.Segment(go));
			if (!go.activeInHierarchy) sb.Append(" (inactive)");
			List<string> names = new List<string>();
			List<string> texts = new List<string>();
			Describe(go, names, texts);
			if (names.Count > 0) sb.Append(" [").Append(string.Join(", ", names)).Append(']');
			foreach (string t in texts) sb.Append(" \"").Append(t.Replace("\n", "\\n")).Append('"');
			sb.Append('\n');
			foreach (GameObject child in HierarchyPath.Children(go)) Print(child, depth + 1, sb, false);
		}

		private static void Describe(GameObject go, List<string> names, List<string> texts)
		{
			List<Component> components = new List<Component>();
			go.GetComponents(components);
			foreach (Component c in components)
			{
				if (c is Transform) continue;
				string model = HierarchyPath.ModelId(c);
				names.Add(model == null ? c.GetType().Name : c.GetType().Name + " <" + model + ">");
				string text = TextOf(c);
				if (!string.IsNullOrEmpty(text)) texts.Add(text);
			}
		}

		private static string TextOf(Component c)
		{
			if (c is Behaviour b && !b.enabled) return null;
			if (c is UnityEngine.UI.Text uiText) return uiText.text;
			if (c is TMPro.TextMeshProUGUI tmp) return tmp.text;
			return null;
		}

		// Whether the active branch holds a text or a component of the game.
		private static bool Worth(GameObject go)
		{
			if (!go.activeInHierarchy) return false;
			List<Component> components = new List<Component>();
			go.GetComponents(components);
			foreach (Component c in components)
			{
				if (!string.IsNullOrEmpty(TextOf(c))) return true;
				if (!IsEngine(c)) return true;
			}
			foreach (GameObject child in HierarchyPath.Children(go))
				if (Worth(child)) return true;
			return false;
		}

		private static bool IsEngine(Component c) => c.GetType().Assembly == typeof(Component).Assembly;
	}
}
