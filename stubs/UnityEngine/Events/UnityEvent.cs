// Stands in for the Unity engine (part: UnityEngine.Events: UnityEvent in its generic forms, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// Listeners are called in the order they were added (those added during a call wait for the next one), after the
	// calls wired in a scene or prefab (persistent calls), which RemoveAllListeners leaves and Instantiate copies.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> listeners;
		[NonSerialized] private List<Delegate> persistentCalls;

		private List<Delegate> Listeners => listeners ?? (listeners = new List<Delegate>());

		private List<Delegate> PersistentCalls => persistentCalls ?? (persistentCalls = new List<Delegate>());

		protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }

		protected void Remove(Delegate d) { Listeners.Remove(d); }

		public void RemoveAllListeners() => Listeners.Clear();

		protected void Call(Action<Delegate> invoke)
		{
			foreach (Delegate d in PersistentCalls.ToArray()) invoke(d);
			foreach (Delegate d in Listeners.ToArray()) invoke(d);
		}

		internal void AddPersistent(Delegate d) => PersistentCalls.Add(d);

		// A copy with the persistent calls, each on the object that map gives for its target.
		internal UnityEventBase Copy(Func<Object, Object> map)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in PersistentCalls)
				copy.AddPersistent(d.Target is Object target ? Delegate.CreateDelegate(d.GetType(), map(target), d.Method) : d);
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() => Call(d => ((UnityAction)d)());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => Call(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Call(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Call(d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
	}
}
