// Stands in for the Unity engine (part: UnityEngine.SceneManagement: scenes made by the player's SceneLoader hook).
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		private readonly int handle;

		internal Scene(int handle) { this.handle = handle; }

		private Engine.SceneRecord Record => handle == 0 ? null : Engine.Scene(handle);

		public string name => Record?.name;
		public bool isLoaded => Record != null && Record.isLoaded;

		public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
		public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
		public override bool Equals(object other) => other is Scene s && s.handle == handle;
		public override int GetHashCode() => handle;
	}

	public static class SceneManager
	{
		public static Scene GetSceneByName(string name)
		{
			Engine.SceneRecord record = Engine.SceneByName(name);
			return new Scene(record?.handle ?? 0);
		}

		// The scene is made by Engine.SceneLoader on a later frame, once allowSceneActivation is true.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
			=> new AsyncOperation(() => { Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive); return true; });
	}
}
