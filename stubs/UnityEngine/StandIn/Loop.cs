// Stands in for the Unity engine (part: the player loop: Start, Update, LateUpdate, coroutines, Destroy at frame end).
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Each frame calls Start, Update, coroutines and LateUpdate, but never FixedUpdate or OnGUI,
	/// which Unity also calls on behaviours.
	/// </summary>
	internal static class Loop
	{
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static readonly List<(Object obj, float time)> timedDestroy = new List<(Object, float)>();
		private static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

		internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

		internal static void QueueStart(MonoBehaviour mb)
		{
			if (!pendingStart.Contains(mb)) pendingStart.Add(mb);
		}

		internal static void AddOperation(AsyncOperation op) => operations.Add(op);

		internal static MonoBehaviour[] Behaviours()
		{
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.ToArray();
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (Object.IsDead(obj)) return;
			if (delay > 0f) timedDestroy.Add((obj, Time.time + delay));
			else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		internal static void Clear()
		{
			behaviours.Clear();
			pendingStart.Clear();
			pendingDestroy.Clear();
			timedDestroy.Clear();
			operations.Clear();
		}

		internal static void Frame(float delta)
		{
			Time.Advance(delta);

			foreach (AsyncOperation op in operations.ToArray())
			{
				op.Step();
				if (op.isDone) operations.Remove(op);
			}

			RunStarts();

			MonoBehaviour[] all = Behaviours();
			foreach (MonoBehaviour mb in all)
				if (mb.started && mb.enableCalled && !mb.destroyed) Lifecycle.Call(mb, "Update");

			Coroutines.Resume(false);

			foreach (MonoBehaviour mb in all)
				if (mb.started && mb.enableCalled && !mb.destroyed) Lifecycle.Call(mb, "LateUpdate");

			Coroutines.Resume(true);

			foreach ((Object obj, float time) in timedDestroy.ToArray())
				if (Time.time >= time)
				{
					timedDestroy.Remove((obj, time));
					if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
				}
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) Lifecycle.DestroyNow(o);
			}
		}

		// Start runs once, before the first Update, for each behaviour enabled on an active object.
		private static void RunStarts()
		{
			MonoBehaviour[] batch = pendingStart.ToArray();
			pendingStart.Clear();
			foreach (MonoBehaviour mb in batch)
			{
				if (mb.destroyed || mb.started || !mb.enableCalled) continue;
				mb.started = true;
				Lifecycle.Call(mb, "Start");
			}
		}
	}
}
