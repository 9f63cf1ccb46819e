// Stands in for the Unity engine (part: coroutine scheduling: null, WaitForSeconds, WaitForEndOfFrame, nested routines, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		private static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (Object.IsDead(owner) || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (Object.IsDead(owner) ? "null" : owner.name) + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, root = routine, methodName = methodName };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == (object)owner && which(co)) Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

		internal static void Clear()
		{
			foreach (Coroutine co in running.ToArray()) co.done = true;
			running.Clear();
		}

		private static void Finish(Coroutine co)
		{
			co.done = true;
			co.stack.Clear();
			running.Remove(co);
		}

		// Resumes the coroutines whose wait is over: after Update (endOfFrame false) or at the frame's end.
		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine co in running.ToArray())
			{
				if (co.done) continue;
				if (Object.IsDead(co.owner) || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
				if (co.waitEndOfFrame != endOfFrame) continue;
				if (!endOfFrame && co.yieldFrame >= Time.frameCount) continue;
				if (co.waitUntil > Time.time) continue;
				if (co.waitFor != null && !co.waitFor.done) continue;
				if (co.waitOperation != null && !co.waitOperation.isDone) continue;
				Step(co);
			}
		}

		private static void Step(Coroutine co)
		{
			co.waitEndOfFrame = false;
			co.waitUntil = 0f;
			co.waitFor = null;
			co.waitOperation = null;
			while (!co.done)
			{
				if (co.stack.Count == 0) { Finish(co); return; }
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					continue;
				}
				object current = top.Current;
				co.yieldFrame = Time.frameCount;
				switch (current)
				{
					case null:
						return;
					case WaitForSeconds w:
						co.waitUntil = Time.time + w.seconds;
						return;
					case WaitForEndOfFrame _:
						co.waitEndOfFrame = true;
						return;
					case Coroutine other:
						if (other.done) continue;
						co.waitFor = other;
						return;
					case AsyncOperation op:
						co.waitOperation = op;
						return;
					case IEnumerator nested:
						co.stack.Push(nested);
						continue;
					default:
						return;
				}
			}
		}
	}
}
