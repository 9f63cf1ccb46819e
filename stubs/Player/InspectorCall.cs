// Part of the player (the start): what an event wired in a scene's inspector calls: a public method of a component
// (or of the GameObject itself) on the object at a path, with simple arguments (int, float, bool, string, enum names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace PlayerStandIn
{
	internal static class InspectorCall
	{
		/// <summary>Calls Component.Method (or GameObject.Method) on go with the given arguments; gives what happened.</summary>
		internal static string Call(GameObject go, string target, string[] args)
		{
			int dot = target.LastIndexOf('.');
			if (dot <= 0 || dot == target.Length - 1) return "call needs Component.Method, not '" + target + "'";
			string typeName = target.Substring(0, dot);
			string methodName = target.Substring(dot + 1);

			object receiver = null;
			if (typeName == "GameObject") receiver = go;
			else
			{
				List<Component> components = new List<Component>();
				go.GetComponents(components);
				foreach (Component c in components)
					for (Type t = c.GetType(); t != null && receiver == null; t = t.BaseType)
						if (t.Name == typeName || t.FullName == typeName) receiver = c;
			}
			if (receiver == null) return "no component " + typeName + " on " + HierarchyPath.Of(go);

			foreach (MethodInfo m in receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (m.Name != methodName) continue;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != args.Length && !(ps.Length > args.Length && ps[args.Length].IsOptional)) continue;
				object[] values = new object[ps.Length];
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
				{
					if (i >= args.Length) values[i] = ps[i].DefaultValue;
					else fits = TryConvert(args[i], ps[i].ParameterType, out values[i]);
				}
				if (!fits) continue;
				object result;
				try
				{
					result = m.Invoke(receiver, values);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
					return "called " + typeName + "." + methodName + " (it threw)";
				}
				// A returned IEnumerator is started as a coroutine here, while Unity's event call
				// discards the return value.
				if (result is System.Collections.IEnumerator routine && receiver is MonoBehaviour mb) mb.StartCoroutine(routine);
				return "called " + typeName + "." + methodName + (m.ReturnType != typeof(void) && !(result is System.Collections.IEnumerator) ? " = " + result : string.Empty);
			}
			return "no public method " + methodName + " of " + typeName + " takes " + args.Length + " such argument(s)";
		}

		private static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) { value = text; return true; }
			if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, inv, out int i)) { value = i; return true; }
			if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out float f)) { value = f; return true; }
			if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, inv, out double d)) { value = d; return true; }
			if (type == typeof(long) && long.TryParse(text, NumberStyles.Integer, inv, out long l)) { value = l; return true; }
			if (type == typeof(bool) && bool.TryParse(text, out bool b)) { value = b; return true; }
			if (type.IsEnum)
			{
				try { value = Enum.Parse(type, text, true); return true; }
				catch (ArgumentException) { return false; }
			}
			return false;
		}
	}
}
