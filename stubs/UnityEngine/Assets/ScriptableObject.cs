// Stands in for the Unity engine (part: ScriptableObject).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			StandIn.Lifecycle.CallScriptable(so, "Awake");
			StandIn.Lifecycle.CallScriptable(so, "OnEnable");
			return so;
		}
	}
}
