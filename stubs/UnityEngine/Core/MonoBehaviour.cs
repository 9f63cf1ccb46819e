// Stands in for the Unity engine (part: MonoBehaviour: coroutines, print).
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Where the behaviour stands in its life: Awake called, OnEnable called (and not yet OnDisable), Start called.
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool enableCalled;
		[NonSerialized] internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = Lifecycle.CallByName(this, methodName) as IEnumerator;
			return routine == null ? null : Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);
		public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
		public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

		public static void print(object message) => Debug.Log(message);
	}
}
