// Stands in for the Unity engine (part: the Android bridge, as on a platform that is not Android: no Java VM).
using System;

namespace UnityEngine
{
	public struct jvalue
	{
		public IntPtr l;
	}

	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name) => IntPtr.Zero;
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => IntPtr.Zero;
		public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => null;
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => IntPtr.Zero;
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) => throw NotAndroid();

		internal AndroidJavaObject() { }

		protected static Exception NotAndroid() => new Exception("AndroidJavaObject is only supported on the Android platform.");

		public IntPtr GetRawObject() => IntPtr.Zero;

		public T GetStatic<T>(string fieldName) => throw NotAndroid();

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) => throw NotAndroid();
	}
}
