// Stands in for the Unity engine (part: component life: AddComponent, Awake/OnEnable/Start/OnDisable/OnDestroy, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class Lifecycle
	{
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// The engine's messages are found by name on the type or its bases, private ones too, without parameters.
		internal static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (found != null) break;
			}
			methods[(type, name)] = found;
			return found;
		}

		internal static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

		// Calls a message; an exception is logged and the loop goes on.
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return;
			object result = Invoke(m, mb, null);
			if (result is IEnumerator routine && name == "Start") Coroutines.Start(mb, routine, null);
		}

		internal static void CallScriptable(ScriptableObject so, string name)
		{
			MethodInfo m = Find(so.GetType(), name);
			if (m != null) Invoke(m, so, null);
		}

		internal static object Invoke(MethodBase m, object target, object[] args)
		{
			try
			{
				return m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// A method by name without parameters (StartCoroutine(string)).
		internal static object CallByName(MonoBehaviour mb, string methodName)
		{
			MethodInfo m = FindByName(mb.GetType(), methodName, null);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Invoke(m, mb, null);
		}

		private static MethodInfo FindByName(Type type, string methodName, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) return m;
					if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value)) return m;
				}
			return null;
		}

		internal static void SendMessage(GameObject go, string methodName, object value)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					// A message that no behaviour here has is skipped without a word, whereas
					// Unity's SendMessage, with its default option of requiring a receiver, logs
					// an error.
					MethodInfo m = FindByName(mb.GetType(), methodName, value);
					if (m != null) Invoke(m, mb, m.GetParameters().Length == 1 ? new[] { value } : null);
				}
		}

		internal static void Broadcast(string methodName, object value)
		{
			foreach (MonoBehaviour mb in Loop.Behaviours())
			{
				if (!mb.isActiveAndEnabled) continue;
				MethodInfo m = FindByName(mb.GetType(), methodName, value);
				if (m != null) Invoke(m, mb, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
		}

		// ---- adding components ----

		internal static Component AddComponent(GameObject go, Type type, List<Object> chain)
		{
			if (go.destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (typeof(Transform).IsAssignableFrom(type)) return go.rectTransform;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent asking for invalid type " + type.Name);
				return null;
			}
			// Only the first type named by each RequireComponent is added here, while Unity also
			// adds the second and third types that the attribute can name.
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && !req.m_Type0.IsAbstract && go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0, chain);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			// As in a loaded scene, every reference is set before the first Awake: the placeholders made for this component
			// (children of its object) wake up after it, once all are made.
			filling++;
			// Unity's AddComponent leaves serialized references null, but this stub fills them
			// with placeholder objects and assets.
			try
			{
				Placeholders.Fill(c, chain);
			}
			finally
			{
				filling--;
			}
			// While an outer AddComponent is still filling, a component added inside it gets no
			// Awake or OnEnable within this call, unlike Unity, which runs them inside
			// AddComponent.
			if (filling == 0 && c is MonoBehaviour && !c.destroyed) Refresh(go);
			return c;
		}

		private static int filling;

		// ---- activation ----

		private static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Loop.Register(mb);
				Call(mb, "Awake");
			}
			if (mb.enabledFlag && !mb.enableCalled && !mb.destroyed && mb.owner.activeInHierarchy)
			{
				mb.enableCalled = true;
				Call(mb, "OnEnable");
				if (!mb.started) Loop.QueueStart(mb);
			}
		}

		private static void Deactivate(MonoBehaviour mb)
		{
			if (mb.enableCalled)
			{
				mb.enableCalled = false;
				Call(mb, "OnDisable");
			}
			Coroutines.StopAll(mb);
		}

		// Brings the callbacks of go and its children in line with whether each object is now active in the hierarchy.
		internal static void Refresh(GameObject go)
		{
			if (go.destroyed) return;
			bool active = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (active)
				{
					if (!go.activeInHierarchy) break;
					Activate(mb);
				}
				else if (mb.enableCalled)
					Deactivate(mb);
			}
			foreach (Transform child in go.rectTransform.children.ToArray())
				Refresh(child.owner);
		}

		internal static void RefreshBehaviour(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.owner.activeInHierarchy || !mb.awoken) return;
			if (mb.enabledFlag && !mb.enableCalled)
			{
				mb.enableCalled = true;
				Call(mb, "OnEnable");
				if (!mb.started) Loop.QueueStart(mb);
			}
			else if (!mb.enabledFlag && mb.enableCalled)
			{
				mb.enableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		// ---- destruction ----

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsDead(obj)) return;
			switch (obj)
			{
				case GameObject go:
					DisableTree(go);
					DestroyTree(go);
					Transform t = go.rectTransform;
					if (t.parentTransform != null) t.parentTransform.children.Remove(t);
					else Engine.RootsOf(t).Remove(t);
					MarkDestroyed(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is MonoBehaviour mb)
					{
						if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
						if (mb.awoken) Call(mb, "OnDestroy");
						Coroutines.StopAll(mb);
					}
					c.owner.components.Remove(c);
					c.destroyed = true;
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		private static void DisableTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
			foreach (Transform child in go.rectTransform.children.ToArray()) DisableTree(child.owner);
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (mb.awoken) Call(mb, "OnDestroy");
					Coroutines.StopAll(mb);
				}
			foreach (Transform child in go.rectTransform.children.ToArray()) DestroyTree(child.owner);
		}

		private static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform child in go.rectTransform.children) MarkDestroyed(child.owner);
		}
	}
}
