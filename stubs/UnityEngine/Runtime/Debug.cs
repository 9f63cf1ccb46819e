// Stands in for the Unity engine (part: Debug: messages go to standard output).
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		private static readonly object gate = new object();

		private static void Write(LogType type, string text)
		{
			string prefix = type == LogType.Log ? string.Empty : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (gate) Console.Out.WriteLine(prefix + text);
			StandIn.Engine.RaiseLog(type, text);
		}

		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		/// <summary>
		/// The context is dropped; in Unity it only ties the message to that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "Null");
		public static void LogException(Exception exception, Object context) => LogException(exception);
	}
}
