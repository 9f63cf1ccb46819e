// Stands in for the Unity engine (part: Screen, SystemInfo, QualitySettings, Input with no touches and no keys).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width => 1920;
		public static int height => 1080;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		private static string deviceId;

		// A stable identifier of this machine and user (a hash, as the engine gives).
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					deviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return deviceId;
			}
		}

		public static string operatingSystem => Environment.OSVersion.ToString();
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => string.Empty;
		public static int graphicsDeviceVendorID => 0;
		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
	}

	public static class QualitySettings
	{
		// Nothing is rendered: the level changes nothing here.
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	// No touch screen and no keyboard reach the game: input comes through the event system's handlers.
	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches => new Touch[0];
		public static int touchCount => 0;
		public static bool GetKeyDown(KeyCode key) => false;
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, Null = 4, Vulkan = 21 }
}
