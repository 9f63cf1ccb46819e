// Stands in for the Unity engine (part: GameObject).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal readonly RectTransform rectTransform;
		[NonSerialized] internal bool activeSelfFlag = true;
		// True for an asset (a prefab, a template) that is not in any scene and runs no callbacks.
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal int sceneHandle;

		public GameObject(string name) : this(name, false)
		{
			Engine.AddRoot(this);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			sceneHandle = Engine.ActiveSceneHandle;
			rectTransform = new RectTransform();
			rectTransform.owner = this;
			components.Add(rectTransform);
		}

		public Transform transform => rectTransform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is taken here, where Unity throws on a tag that is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf => activeSelfFlag;

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				Transform t = rectTransform;
				while (t.parentTransform != null)
				{
					if (!t.owner.activeSelfFlag) return false;
					t = t.parentTransform;
				}
				return t.owner.activeSelfFlag && !t.owner.isAsset;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value || destroyed) return;
			activeSelfFlag = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType, null);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components)
				if (!c.destroyed && c is T t) results.Add(t);
		}

		// Depth first, on active objects only (an asset's own activeSelf flags decide within it).
		public T GetComponentInChildren<T>()
		{
			List<T> found = new List<T>();
			if (activeInHierarchy || transform.root.gameObject.isAsset) Collect(this, found, true);
			return found.Count > 0 ? found[0] : default;
		}

		internal static void Collect<T>(GameObject go, List<T> result, bool first)
		{
			if (!go.activeSelfFlag || go.destroyed) return;
			foreach (Component c in go.components)
				if (!c.destroyed && c is T t)
				{
					result.Add(t);
					if (first) return;
				}
			foreach (Transform child in go.rectTransform.children)
			{
				Collect(child.owner, result, first);
				if (first && result.Count > 0) return;
			}
		}

		public void SendMessageUpwards(string methodName)
		{
			for (Transform t = rectTransform; t != null; t = t.parentTransform) Engine.SendMessage(t.owner, methodName);
		}
	}
}
