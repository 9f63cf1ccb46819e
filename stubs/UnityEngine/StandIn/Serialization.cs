// Stands in for the Unity engine (part: which fields the engine serializes, used by Instantiate, placeholders and JsonUtility).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class Serialization
	{
		private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		internal static readonly Assembly StandInAssembly = typeof(Object).Assembly;

		// The fields of type and its bases (down to the engine's own base classes) that the engine would keep:
		// public or [SerializeField], not [NonSerialized], not static, const or readonly.
		// Stand-in types (this assembly) keep all their fields but [NonSerialized] ones.
		internal static FieldInfo[] Fields(Type type)
		{
			if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsLiteral) continue;
					bool standIn = t.Assembly == StandInAssembly;
					if (!standIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
					if (!standIn && !IsSerializable(f.FieldType)) continue;
					list.Add(f);
				}
			}
			found = list.ToArray();
			cache[type] = found;
			return found;
		}

		// Types whose values the engine keeps in a field: primitives, enums, strings, engine structs, engine objects,
		// [Serializable] classes and structs, and arrays / List<T> of those.
		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
			// Other generic types are refused here, while Unity also keeps the fields of a
			// [Serializable] generic type.
			if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
			if (t.Assembly == StandInAssembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
			return t.IsSerializable && !t.IsGenericTypeDefinition;
		}

		private static bool IsElement(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);
	}
}
