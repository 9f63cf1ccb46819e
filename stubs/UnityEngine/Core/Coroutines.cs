// Stands in for the Unity engine (part: the coroutine types and yield instructions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int yieldFrame;
		internal float waitUntil;
		internal bool waitEndOfFrame;
		internal Coroutine waitFor;
		internal AsyncOperation waitOperation;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float waitUntil = -1f;

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < waitUntil) return true;
				waitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting => predicate();
	}

	// An operation that completes on a later frame of the loop (scene loads, resource loads, web requests).
	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> completedHandlers;
		private readonly Func<bool> work;

		internal AsyncOperation() { }

		// work is called once a frame while not done and activation is allowed; it returns true when finished.
		internal AsyncOperation(Func<bool> work)
		{
			this.work = work;
			StandIn.Loop.AddOperation(this);
		}

		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone) value(this);
				else completedHandlers += value;
			}
			remove { completedHandlers -= value; }
		}

		internal void Step()
		{
			if (isDone) return;
			// Progress jumps straight to 0.9 on the first step and to 1 on completion, so no real
			// loading progress is reported in between, as Unity would.
			if (progress < 0.9f) { progress = 0.9f; return; }
			if (!allowSceneActivation) return;
			bool finished = true;
			try
			{
				if (work != null) finished = work();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			if (finished) Complete();
		}

		internal void Complete()
		{
			if (isDone) return;
			progress = 1f;
			isDone = true;
			try
			{
				completedHandlers?.Invoke(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest(Object asset) : base(() => true) { this.asset = asset; }

		public Object asset { get; }
	}
}
