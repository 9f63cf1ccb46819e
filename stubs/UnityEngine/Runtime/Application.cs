// Stands in for the Unity engine (part: Application, on a desktop player whose one network is Engine.NetworkFolder).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage { Chinese = 6, English = 10, Unknown = 42 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isPlaying => true;
		public static string version => "1.0";
		public static SystemLanguage systemLanguage => SystemLanguage.Unknown;
		public static NetworkReachability internetReachability =>
			Engine.NetworkFolder != null && Directory.Exists(Engine.NetworkFolder) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string persistentDataPath => Engine.DataFolder;

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(Engine.DataFolder, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// No browser, mail client or store is opened; the request is logged.
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		public static void Quit() => Engine.Quit();

		// Not supported on this platform: the callback is never called.
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
	}
}
