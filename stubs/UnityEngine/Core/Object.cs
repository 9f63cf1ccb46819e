// Stands in for the Unity engine (part: UnityEngine.Object, with the engine's null rule for destroyed objects).
using System;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// Only two of Unity's flags, with Unity's values.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1
	}

	public class Object
	{
		private static int lastInstanceId;

		[NonSerialized] internal int instanceId = NextInstanceId();
		[NonSerialized] internal bool destroyed;
		[NonSerialized] private string objectName = string.Empty;


		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		internal static int NextInstanceId() => Interlocked.Increment(ref lastInstanceId);

		public int GetInstanceID() => instanceId;

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public override int GetHashCode() => instanceId;

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		internal static bool IsDead(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xDead = IsDead(x), yDead = IsDead(y);
			if (xDead || yDead) return xDead && yDead;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsDead(exists);

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

		public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		/// <summary>
		/// allowDestroyingAssets is ignored, where Unity refuses to destroy an asset, with an
		/// error, unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target) => Engine.KeepOnLoad(target);

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in Engine.FindLive(typeof(T))) return (T)o;
			return null;
		}
	}
}
