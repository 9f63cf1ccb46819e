// Stands in for the Unity engine (part: Instantiate: copies a hierarchy with its components' field values,
// references into the copied hierarchy pointing at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(sourceGo, map);
			clone.name = sourceGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);

			// The copy is placed as a root or under the parent, then wakes up as a scene object would.
			Transform t = clone.rectTransform;
			Engine.assetRoots.Remove(t);
			clone.isAsset = parent != null && parent.root.owner.isAsset;
			if (parent != null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
				clone.sceneHandle = parent.root.owner.sceneHandle;
			}
			else
			{
				clone.sceneHandle = Engine.ActiveSceneHandle;
				Engine.AddRoot(clone);
			}
			if (position.HasValue) t.position = position.Value;
			if (rotation.HasValue) t.rotation = rotation.Value;
			if (parent != null && worldPositionStays && !position.HasValue)
			{
				t.position = sourceGo.transform.position;
				t.rotation = sourceGo.transform.rotation;
			}
			Lifecycle.Refresh(clone);
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true);
			Engine.assetRoots.Add(copy.rectTransform);
			copy.activeSelfFlag = source.activeSelfFlag;
			copy.tag = source.tag;
			map[source] = copy;
			map[source.rectTransform] = copy.rectTransform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = copy;
				if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.rectTransform.children)
			{
				if (child.destroyed) continue;
				GameObject childCopy = CloneTree(child.owner, map);
				Engine.assetRoots.Remove(childCopy.rectTransform);
				childCopy.rectTransform.parentTransform = copy.rectTransform;
				copy.rectTransform.children.Add(childCopy.rectTransform);
			}
			return copy;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Serialization.Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, f.DeclaringType.Assembly == Serialization.StandInAssembly, 0));
		}

		private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, bool shallow, int depth)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _:
					return value;
				case Events.UnityEventBase e:
					// Listeners added at run time are not part of a copy; the calls wired in the prefab are, on the copied objects.
					return e.Copy(o => map.TryGetValue(o, out Object mapped) ? mapped : o);
				case Array array:
				{
					Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
					for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), null, map, shallow, depth + 1), i);
					return copy;
				}
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
				{
					IList copy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) copy.Add(CopyValue(item, null, map, shallow, depth + 1));
					return copy;
				}
			}
			Type t = value.GetType();
			if (shallow || t.IsPrimitive || t.IsEnum || depth > 10 || t.Assembly == Serialization.StandInAssembly) return value;
			if (!t.IsSerializable) return value;
			// A [Serializable] class or struct of the game is a value of the copy, not shared with the original.
			object fresh = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
			foreach (FieldInfo f in Serialization.Fields(t))
				f.SetValue(fresh, CopyValue(f.GetValue(value), f.FieldType, map, false, depth + 1));
			return fresh;
		}

		// Instantiate of an asset that is not a GameObject (a ScriptableObject, a material, a sprite ...).
		private static Object CloneAsset(Object original)
		{
			Type type = original.GetType();
			Object copy;
			try
			{
				copy = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
				copy.instanceId = Object.NextInstanceId();
			}
			CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject so)
			{
				Lifecycle.CallScriptable(so, "Awake");
				Lifecycle.CallScriptable(so, "OnEnable");
			}
			return copy;
		}
	}
}
