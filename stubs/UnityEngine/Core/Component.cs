// Stands in for the Unity engine (part: Component, Behaviour).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject => owner;
		public Transform transform => owner?.rectTransform;

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

		/// <summary>
		/// This stub has only the name-only form; Unity also has overloads that take a value and
		/// SendMessageOptions.
		/// </summary>
		public void SendMessageUpwards(string methodName) => owner.SendMessageUpwards(methodName);
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb && owner != null) StandIn.Engine.RefreshBehaviour(mb);
			}
		}

		public bool isActiveAndEnabled => enabledFlag && owner != null && owner.activeInHierarchy;
	}
}
