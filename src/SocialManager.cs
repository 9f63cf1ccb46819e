/*
 * Singleton component that collects the social connection components on its object. It loads
 * friend avatars through a file cache and exchanges lists of opened locations with a web API.
 * Start claims the static instance, keeps it across scene loads and gathers the connections. Their
 * Init runs only once Init has also been requested, and the two can come in either order. Avatar
 * loads run one coroutine per friend and raise onImageLoad when done. DoSave posts the unsealed,
 * non-generated explore ids for each linked account id. DoLoad posts friend ids of one connection
 * type and copies the returned locations onto the matching friends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Social;
using DorneVo;

public class SocialManager : MonoBehaviour {

	public static SocialManager instance;
	/// <summary>
	/// Static, so an Init request made before any instance exists is kept until Start runs.
	/// </summary>
	static bool initRequest = false;
	[SerializeField]
	private Sprite defaultSprite;
	[SerializeField]
	private string apiUrl = string.Empty;

	private IEnumerator coSave;
	private IEnumerator coLoad;

	[HideInInspector]
	public List<FriendConnection> friends = new List<FriendConnection>();
	[HideInInspector]
	public MyConnections me = new MyConnections();

	private List<BaseConnection> connections = new List<BaseConnection>();
	[HideInInspector]
	public SocialEvent onFriendsUpdate = new SocialEvent();
	[HideInInspector]
	public SocialEvent onImageLoad = new SocialEvent();
	/// <summary>
	/// Tracks in-flight avatar loads, so each friend has at most one at a time.
	/// </summary>
	private Dictionary<FriendConnection, Coroutine> activeConnections = new Dictionary<FriendConnection, Coroutine>();

	/// <summary>
	/// Loads the image.
	/// </summary>
	/// <param name="friendConnection">Friend connection.</param>
	public void LoadImage(FriendConnection friendConnection) {
		// A repeat call while that friend's load is running does nothing.
		if (!activeConnections.ContainsKey(friendConnection)) {
			var conn = StartCoroutine(LoadImageCoroutine(friendConnection));
			activeConnections.Add(friendConnection, conn);
		}
	}

	private IEnumerator LoadImageCoroutine(FriendConnection friendConnection) {
		WWW www = null;
		// Clears the image first, so listeners see null if loading fails.
		friendConnection.image = null;


		if (string.IsNullOrEmpty(friendConnection.imageUrl)) {
			// With no URL, the event is still raised so listeners are not left waiting.
			onImageLoad.Invoke(friendConnection);
			activeConnections.Remove(friendConnection);
			yield break;
		}

		www = GetCachedWWW (friendConnection.imageUrl, friendConnection.connectionId);

		if (www != null) {
			yield return www;

			if (string.IsNullOrEmpty (www.error)) {
				// The 32x32 texture is only a starting size; LoadImageIntoTexture resizes it to
				// the downloaded image.
				friendConnection.image = new Texture2D (32, 32);
				www.LoadImageIntoTexture (friendConnection.image);
			}
		}

		// The entry is removed before the event is raised, so a listener can start a new load for
		// the same friend.
		activeConnections.Remove(friendConnection);
		onImageLoad.Invoke (friendConnection);
	}

	/// <summary>
	/// Gets the cached www.
	/// </summary>
	/// <returns>The cached www.</returns>
	/// <param name="url">URL.</param>
	/// <param name="id">Identifier.</param>
	public WWW GetCachedWWW(string url, string id) {
		// The cache file is named by the id inside the temporary cache folder.
		string filePath = Path.Combine(Application.temporaryCachePath, id);
		bool web = false;
		WWW www = null;
		bool isCached = true;

		try
		{
			isCached = true;
			if (File.Exists(filePath)) {
				var date = File.GetLastWriteTimeUtc(filePath);
				var dateNow = System.DateTime.UtcNow;

				double delta = dateNow.Subtract(date).TotalHours;
				// Files older than 300 hours are fetched again. For example, a file written 320
				// hours ago has a delta of 320, which is above 300, so the URL is used.
				if (delta > 300.0) {
					isCached = false;
				}
			}

			if (isCached && File.Exists(filePath)) {
				var uri = "file://" + filePath;
				www = new WWW(uri);
			}
			else {
				web = true;
				www = new WWW(url);
			}
		}
		catch (System.Exception) {
			// Any file-system error falls back to the network.
			web = true;
			www = new WWW(url);
		}

		// Runs on the static instance, so an instance must exist. The caller and DoLoad both wait
		// on the same request.
		instance.StartCoroutine(DoLoad(www, filePath, web));
        
		return www;
	}

	private IEnumerator DoLoad(WWW www, string filePath, bool web) {
		yield return www;

		if (string.IsNullOrEmpty(www.error)) {
			if (web) {
				try {
					// Only network downloads that returned bytes are written to the cache.
					if (www.bytesDownloaded > 0) {
						File.WriteAllBytes(filePath, www.bytes);
					}
				}
				catch (System.Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}
		else {
			if (!web) {
				try {
					// A failed read from the cache deletes the file, so the next call downloads it
					// again.
					File.Delete(filePath);
				}
				catch (System.Exception exception) {
					Debug.LogException(exception);
				}
			}
		}
	}

    private void Start() {
		// Later copies return here and leave the first instance in place.
		if (instance != null) {
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);

        // The list is refilled from the components on this object.
        connections.Clear();
		GetComponents<BaseConnection>(connections);
		InitInternal();
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	public static void Init() {
		// Records the request, then runs it now if an instance already exists; otherwise Start
		// runs it.
		initRequest = true;
		if (instance != null) {
			instance.InitInternal();
		}
	}

    private void InitInternal() {
		// Connections initialize only when both an instance exists and Init has been requested.
		if (instance == null || !initRequest) {
			return;
		}

		foreach (var conn in connections) {
			conn.Init(this);
		}
    }

	/// <summary>
	/// Returns the first connection assignable to T, or null if there is no instance or no match.
	/// </summary>
	public static T GetConnection<T>() where T : BaseConnection {
		if (instance == null) {
			return null;
		}

		foreach (var conn in instance.connections) {
			var con = conn as T;
			if (con != null) {
				return con;
			}
		}
		return null;
	}

	public static List<FriendConnection> GetFriends() {
		// Returns the live list, so callers' changes affect the manager.
		return instance.friends;
	}

	public static List<FriendConnection> GetFriends(ConnectionType type) {
		// FindAll builds a new list with only the friends of the given type.
		return instance.friends.FindAll(obj => obj.connection == type); 
	}

	/// <summary>
	/// Gets the friend.
	/// </summary>
	/// <returns>The friend.</returns>
	/// <param name="CONNECTION">Connection type.</param>
	/// <param name="ID">IDentifier.</param>
	public FriendConnection GetFriend(ConnectionType CONNECTION, string ID) {

		// Linear search that returns the first friend matching both type and id.
		foreach (var friend in friends) {
			if ((friend.connection == CONNECTION) && (friend.connectionId == ID)) {
				return friend;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the friend.
	/// </summary>
	/// <param name="FRIEND">Friend.</param>
	public void AddFriend(FriendConnection FRIEND) {
		friends.Add(FRIEND);
	}

    /// <summary>
	/// Saves the progress.
	/// </summary>
	public void SaveProgress() {
		if (coSave != null) {
			return;
		}

	}

	private bool WaitForGameReady() {
		// Saving waits until the game is ready, game data is loaded and no game save is running.
		return Game.IsReady && Collection.IsGameDataLoaded && !Game.IsSaving;
	}

	private IEnumerator DoSave() {
		yield return new WaitUntil(WaitForGameReady);

		// Prepare data
		List<string> lst = new List<string>();
		var locations = Collection.GetGroup<Explore> ("explore", true);

		// With no explore group there is nothing to send, and the coroutine stops.
		if ((locations == null) || (locations.Count == 0)) {
			yield break;
		}

		foreach (var location in locations) {
			if (location == null) {
				continue;
			}

			if (location.Generated != null) {
				// Do not write generated explore
				continue;
			}

			if (!location.IsSealed ()) {
				// Opened locations
				lst.Add (location.Id);
			}
		}

		RequestData rd = new RequestData ();
		rd.command = "SAVE";

		// Each linked account id that is not null gets its own entry, and each entry gets its own
		// copy of the location array.
		if (me.facebookId != null) {
			rd.players.Add (new PlayerData () { connection = (int)ConnectionType.FACEBOOK, connectionId = me.facebookId, locations = lst.ToArray () });
		}
		if (me.gamecenterId != null) {
			rd.players.Add (new PlayerData () { connection = (int)ConnectionType.GAME_CENTER, connectionId = me.gamecenterId, locations = lst.ToArray () });
		}
		if (me.googleplayId != null) {
			rd.players.Add (new PlayerData () { connection = (int)ConnectionType.GOOGLE_PLAY, connectionId = me.googleplayId, locations = lst.ToArray () });
		}
		if (me.kongregateId != null) {
			rd.players.Add (new PlayerData () { connection = (int)ConnectionType.KONGREGATE, connectionId = me.kongregateId, locations = lst.ToArray () });
		}

		WWWForm form = new WWWForm();
		form.AddField("data", JsonUtility.ToJson(rd));

		// Do call
		WWW web = new WWW(apiUrl, form);
		yield return web;
		// Cleared after the request finishes, whatever its result.
		coSave = null;
	}

    /// <summary>
	/// Loads the progress.
	/// </summary>
	public void LoadProgress() {
		if (coLoad != null) {
			return;
		}


	}

	private IEnumerator DoLoad() {
		// With no friends, no request is made.
		if (friends.Count == 0) {
			coLoad = null;
			yield break;
		}

		// Prepare data
		RequestData rd = new RequestData ();
		rd.command = "LOAD";

		foreach (var friend in friends) {
			// Only friends of this one connection type are sent.
			if (friend.connection != ConnectionType.FACEBOOK) {
				continue;
			}
			rd.players.Add (new PlayerData () { connection = (int)friend.connection, connectionId = friend.connectionId });
		}

		if (rd.players.Count == 0) {
			coLoad = null;
			yield break;
		}

		WWWForm form = new WWWForm();
		try
		{
			form.AddField("data", JsonUtility.ToJson(rd));
		}
		catch (System.Exception ex) {
			Debug.LogException (ex);
			form = null;
			yield break;
		}

		// Do request
		WWW web = new WWW (apiUrl, form);
		yield return web;

		// A request error ends the coroutine without parsing or raising the event.
		if (!string.IsNullOrEmpty(web.error)) {
			yield break;
		}

		// Parse result
		ResponseData response = null;
		try {
			response = JsonUtility.FromJson<ResponseData>(web.text);
		}
		catch (System.Exception ex) {
			Debug.LogException ( ex );
			yield break;
		}

		if (response != null) {
			if (response.error == 0) {
				foreach (var player in response.players) {
					// A returned player that matches no known friend is skipped. A matching friend
					// gets a copy of the returned locations.
					var friend = GetFriend ((ConnectionType)player.connection, player.connectionId);
					if (friend == null) {
						continue;
					}

					// Update friend locations
					friend.locations = (string[])player.locations.Clone ();
				}
			}
		}

		// Raised with a null argument whether or not the response reported an error.
		onFriendsUpdate.Invoke ( null );
		coLoad = null;
	}

}
