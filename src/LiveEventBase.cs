/*
 * Drives one live event, stored as a ScriptableObject asset, through its tease, activate, complete
 * and shutdown phases, and saves its progress flags as JSON under a key built from its id. Init
 * hooks CheckConditions onto the explore after-work event, loads or creates save data and resets
 * blacklisting. Callers then advance the event through Tease, Activate, Complete, Shutdown and
 * SetState. Each phase's First method is guarded by the matching save flag and may start a story
 * at the tease or unlock location once that location is fully discovered. A pooled timer view and
 * location blacklisting follow the phase according to the serialized flags.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland.Logic;

/// <summary>
/// Serializable UnityEvent subclass, so state-change listeners receive a typed LiveEventFlowState.
/// </summary>
[Serializable]
public class LiveEventStateChanged : UnityEvent<LiveEventFlowState>
{
}
public class LiveEventBase : ScriptableObject
{
	/// <summary>
	/// Not serialized; it is supplied at runtime through UpdateSetting. While it is null, the
	/// explore id getters fall back to the serialized ids, and timers and flavor are withheld.
	/// </summary>
	[NonSerialized]
	protected LiveEventSetting m_Setting;

	[SerializeField]
	protected string m_Id;

	/// <summary>
	/// Holds the enum's default until SetState changes it; CanEnd and HasFlavor compare against it.
	/// </summary>
	protected LiveEventFlowState m_CurrentState;

	/// <summary>
	/// Null until Init calls TryToLoad, and null again after ClearSaveData. Several phase methods
	/// dereference it directly, so Init must run before them.
	/// </summary>
	[NonSerialized]
	protected LiveEventSaveData m_SaveData;

	[Header("Explores")]
	[SerializeField]
	protected string m_TeaseExploreId;

	[SerializeField]
	protected string m_UnlockExploreId;

	[Header("Stories")]
	[SerializeField]
	protected string m_TeaseStoryId;

	[SerializeField]
	protected string m_ActivateStoryId;

	[SerializeField]
	protected string m_EndedStoryId;

	[SerializeField]
	protected string m_OfflineStoryId;

	[SerializeField]
	protected string m_CompletedBackupStoryId;

	[Header("Flags")]
	[SerializeField]
	protected bool m_HasTeasingTimer = false;

	[SerializeField]
	protected bool m_HasActiveTimer = false;

	[SerializeField]
	protected bool m_ShowConditionWhileActive = false;

	[SerializeField]
	protected bool m_HasTimerInfo = false;

	[SerializeField]
	protected bool m_BlacklistOnOffline;

	[SerializeField]
	protected bool m_BlacklistOnEnd;

	[SerializeField]
	protected bool m_BlacklistOnComplete;

	[SerializeField]
	protected bool m_IsPermanent = false;

	[SerializeField]
	protected bool m_ShutDownOnComplete = false;

	/// <summary>
	/// Set by Complete just before it calls Shutdown, so ShutdownFirst skips the ended story. It is
	/// reset only in Init.
	/// </summary>
	protected bool m_ThisShutdownCameFromComplete;

	[SerializeField]
	protected bool m_HasFlavor;

	[Header("Timer")]
	[SerializeField]
	protected Vector2 m_TimerPosition;

	[SerializeField]
	protected int m_TeaseTimerId;

	[SerializeField]
	protected int m_ActiveTimerId;

	[SerializeField]
	protected string m_TimerInfoContent;

	private LiveEventTimer m_TimerBar;

	[Header("Map")]
	[SerializeField]
	protected string m_Tag;

	[SerializeField]
	protected List<Vector3> m_MapStamps;

	[SerializeField]
	protected List<Vector3> m_MapPoints;

	[SerializeField]
	protected List<Vector3> m_MapFOWs;

	private string m_SettingString = "_setting";

	/// <summary>
	/// Save key suffix: an id of "harvest" is stored under "harvest_save".
	/// </summary>
	private string m_SaveString = "_save";

	/// <summary>
	/// Invoked by SetState each time the state actually changes.
	/// </summary>
	private LiveEventStateChanged OnStateChange = new LiveEventStateChanged();

	public bool WasOfflineDuringInit = false;

	protected string m_TimerName = "LiveEventTimer";

	public LiveEventSetting Setting { get { return m_Setting; } }
	public string Id { get { return m_Id; } }

	public LiveEventSaveData SaveData { get { return m_SaveData; } }

	public string TeaseExploreId
	{
		get
		{
			// A non-empty teaseLocationId in the setting overrides the serialized tease explore
			// id.
			if (m_Setting != null && !string.IsNullOrEmpty(m_Setting.teaseLocationId))
			{
				return m_Setting.teaseLocationId;
			}

			return m_TeaseExploreId;
		}
	}

	public string UnlockExploreId
	{
		get
		{
			if (m_Setting != null)
			{
				if (!string.IsNullOrEmpty(m_Setting.unlockLocationId))
				{
					return m_Setting.unlockLocationId;
				}
			}

			return m_UnlockExploreId;
		}
	}

	public bool IsPermanent { get { return m_IsPermanent; } }

	public LiveEventTimer Timer { get { return m_TimerBar; } }

	private List<string> Explores
	{
		get
		{
			return EventExplores;
		}
	}

	/// <summary>
	/// Subclasses override this to name the event's locations. The base returns a new empty list on
	/// every read, so blacklisting has nothing to act on.
	/// </summary>
	protected virtual List<string> EventExplores
	{
		get
		{
			return new List<string>();
		}
	}

	public string Tag
	{
		get
		{
			return m_Tag;
		}
	}

	/// <summary>
	/// The save-flag properties read as false while no save data exists.
	/// </summary>
	protected virtual bool IsCompleted
	{
		get
		{
			if (m_SaveData == null)
				return false;

			return m_SaveData.IsCompleted;
		}
	}
	protected virtual bool IsStarted
	{
		get
		{
			if (m_SaveData == null)
				return false;

			return m_SaveData.IsStarted;
		}
	}

	public virtual bool IsTeased
	{
		get
		{
			if (m_SaveData == null)
				return false;

			return m_SaveData.IsTeased;
		}
	}

	protected virtual bool IsEnded
	{
		get
		{
			if (m_SaveData == null)
				return false;

			return m_SaveData.IsEnded;
		}
	}

	public virtual void Init()
	{
		m_ThisShutdownCameFromComplete = false;
		// Removing before adding keeps repeated Init calls from registering CheckConditions twice.
		LocationManager<Explore>.OnAfterWork.RemoveListener(CheckConditions);
		LocationManager<Explore>.OnAfterWork.AddListener(CheckConditions);
		TryToLoad();
		// Restores all event locations first, then blacklists them again only for a completed
		// event configured to do so.
		BlacklistLocations(false);
		if (IsCompleted && m_BlacklistOnComplete)
		{
			BlacklistLocations(true);
		}
	}

	public virtual void UpdateSetting(LiveEventSetting setting)
	{
		m_Setting = setting;
	}

	public virtual void Save()
	{
		if (m_SaveData == null)
			return;

		string jsonSetting = JsonUtility.ToJson(m_SaveData);
		Collection.TrySetString(m_Id + m_SaveString, jsonSetting);
	}

	/// <summary>
	/// After this call, save data is never null, even when no key is stored or parsing yields null.
	/// </summary>
	protected virtual void TryToLoad()
	{
		Load();
		if (m_SaveData == null)
		{
			m_SaveData = new LiveEventSaveData();
		}
	}

	public virtual void ClearSaveData()
	{
		m_SaveData = null;
	}

	private void Load()
	{
		string jsonSaveData;
		if (!Collection.TryGetString(m_Id + m_SaveString, out jsonSaveData))
		{
			return;
		}

		var saveData = JsonUtility.FromJson<LiveEventSaveData>(jsonSaveData);
		// A null parse result leaves the existing save data untouched.
		if (saveData == null)
			return;

		m_SaveData = saveData;
	}

	public virtual void OnOffline()
	{
		// Completed or ended events do nothing when going offline.
		if (IsCompleted || IsEnded)
			return;
		Collection.Flavor = null;
		// The active timer takes priority; the teasing timer applies only to an event that is
		// teased but not yet started.
		if (IsStarted && m_HasActiveTimer)
		{
			SpawnTimer();
		}
		else if (IsTeased && m_HasTeasingTimer && !IsStarted)
		{
			SpawnTimer();
		}

		if (m_BlacklistOnOffline)
		{
			BlacklistLocations(true);
		}

		// If there's an offline story, do the offline story.
		if (!string.IsNullOrEmpty(m_OfflineStoryId))
		{
			// The offline story is placed at the first entry of EventExplores.
			var location = Collection.GetObject<Explore>(EventExplores[0]);
			if (location == null)
				return;

			StoryManager.CreateStory(m_OfflineStoryId, location, null);
		}
	}
	public virtual void Wait()
	{
	}

	public virtual void Tease()
	{
		// TeaseFirst runs only before the first tease, but Save runs on every call that passes
		// CanTease.
		if (CanTease())
		{
			if (!IsTeased)
				TeaseFirst();

			Save();
			
			if (IsTeased && !IsStarted && m_HasTeasingTimer)
			{
				SpawnTimer();
			}
		}
	}

	public virtual void Activate()
	{
		if (CanStart())
		{
			if (!IsStarted)
			{
				// The timer decision is made before ActivateFirst and repeated after the views
				// refresh. It needs an active timer, a setting, and an event that is not ended
				// unless it is permanent.
				if (m_HasActiveTimer && m_Setting != null && (!IsEnded || IsPermanent))
					SpawnTimer();
				else
					DespawnTimer();
				ActivateFirst();
				// Activation also marks the event as teased, so an event that skipped its tease
				// phase still counts as teased, for example in MarkedForNew.
				m_SaveData.IsTeased = true;
				Save();
			}

			if (IsStarted && !string.IsNullOrEmpty(m_Tag) && HasFlavor())
			{
				Collection.Flavor = m_Tag;
				DriftwoodIsland.Game.PeopleView.Refresh();
			}

			DriftwoodIsland.Game.CampView.Refresh();

			if (m_HasActiveTimer && m_Setting != null && (!IsEnded || m_IsPermanent))
				SpawnTimer();
			else
				DespawnTimer();
		}
		else if (m_ShowConditionWhileActive && !IsStarted)
		{
			// A condition-only timer is shown when start conditions fail but the event is
			// configured to display them.
			SpawnTimer(true);
		}

		// CanComplete is false in the base, so here completion comes only from overrides or direct
		// calls.
		if(CanComplete())
		{
			Complete();
		}
	}

	public virtual void Complete()
	{
		// CompleteFirst and its save run only the first time; later calls still despawn the timer
		// and may shut down.
		DespawnTimer();
		if (!IsCompleted)
		{
			CompleteFirst();
			Save();
		}

		if (m_ShutDownOnComplete)
		{
			// CanEnd then passes through its IsCompleted && m_ShutDownOnComplete branch.
			m_ThisShutdownCameFromComplete = true;
			Shutdown();
		}
	}

	public virtual void Shutdown()
	{
		if (CanEnd())
		{
			DespawnTimer();
			if (!IsEnded)
			{
				// The ended story is offered only to events the player saw teased or started.
				if (IsTeased || IsStarted)
					ShutdownFirst();

				SaveData.IsEnded = true;
				Save();
			}
			// Flavor is cleared only if it still holds this event's tag, so another event's flavor
			// survives.
			if (IsEnded && !string.IsNullOrEmpty(m_Tag) && Collection.Flavor == m_Tag)
			{
				Collection.Flavor = null;
			}

			DriftwoodIsland.Game.CampView.Refresh();

			if (!m_BlacklistOnEnd)
				return;

			BlacklistLocations(true);

		}
		
	}

	public virtual void Disable()
	{
		BlacklistLocations(true);
	}

	public virtual void OnOfflineFirst()
	{

	}

	/// <summary>
	/// With no tease location or story, or with the location not found, the event is just marked
	/// teased. A fully discovered location also starts the tease story. Otherwise nothing changes,
	/// and the next Tease tries again.
	/// </summary>
	public virtual void TeaseFirst()
	{
		if(string.IsNullOrEmpty(TeaseExploreId) || string.IsNullOrEmpty(m_TeaseStoryId))
		{
			m_SaveData.IsTeased = true;
			Save();
			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}
			return;
		}
		var location = Collection.GetObject<Explore>(TeaseExploreId);
		if (location == null)
		{
			m_SaveData.IsTeased = true;
			Save();

			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}
			return;
		}
		if (location.Discover.Amount.IsFull())
		{
			m_SaveData.IsTeased = true;
			Save();
			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}

			StoryManager.CreateStory(m_TeaseStoryId, location, null);
		}
	}

	/// <summary>
	/// Mirrors TeaseFirst for the start flag, using the unlock location and the activate story.
	/// </summary>
	public virtual void ActivateFirst()
	{
		if (string.IsNullOrEmpty(UnlockExploreId) || string.IsNullOrEmpty(m_ActivateStoryId))
		{
			m_SaveData.IsStarted = true;
			Save();
			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}
			return;
		}
		var location = Collection.GetObject<Explore>(UnlockExploreId);
		if (location == null)
		{
			m_SaveData.IsStarted = true;
			Save();
			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}
			return;
		}
		if (location.Discover.Amount.IsFull())
		{
			m_SaveData.IsStarted = true;
			Save();
			if (Timer != null)
			{
				Timer.OnStateChange(m_CurrentState);
			}
			StoryManager.CreateStory(m_ActivateStoryId, location, null);

		}
		
	}

	/// <summary>
	/// Only sets the flag; Complete does the saving.
	/// </summary>
	protected virtual void CompleteFirst()
	{
		m_SaveData.IsCompleted = true;
	}

	public virtual void ShutdownFirst()
	{
		if(string.IsNullOrEmpty(m_EndedStoryId))
		{
			return;
		}
		// The ended story plays at the unlock location, not the tease location.
		var location = Collection.GetObject<Explore>(UnlockExploreId);
		if (location == null)
		{
			return;
		}

		if (!m_ThisShutdownCameFromComplete)
		{
			DriftwoodIsland.StoryManager.CreateStory(m_EndedStoryId, location, null);
		}
		
	}

	/// <summary>
	/// A repeated state is ignored. With m_BlacklistOnOffline set, entering OFFLINE blacklists the
	/// locations and leaving it restores them. Listeners and the timer are notified after the state
	/// is stored.
	/// </summary>
	public virtual void SetState(LiveEventFlowState state)
	{		
		if(state != m_CurrentState)
		{
			if (state == LiveEventFlowState.OFFLINE && m_BlacklistOnOffline)
			{
				BlacklistLocations(true);
			}
			else if (m_CurrentState == LiveEventFlowState.OFFLINE && m_BlacklistOnOffline)
			{
				BlacklistLocations(false);
			}

			m_CurrentState = state;

			OnStateChange.Invoke(m_CurrentState);

			if (m_TimerBar != null)
			{
				m_TimerBar.OnStateChange(m_CurrentState);
			}
		}		
	}

	/// <summary>
	/// Teasing is allowed with no tease location, with an unknown one, or once it is fully
	/// discovered.
	/// </summary>
	protected virtual bool CanTease()
	{
		if(string.IsNullOrEmpty(TeaseExploreId))
		{
			return true;
		}
		var location = Collection.GetObject<Explore>(TeaseExploreId);
		if (location == null || location.Discover.Amount.IsFull())
		{
			return true;
		}

		return false;
	}

	protected virtual bool CanStart()
	{
		
		// Started events always pass, so repeated Activate calls keep refreshing flavor and the
		// timer.
		if (IsStarted)
		{
			return true;
		}

		if (string.IsNullOrEmpty(UnlockExploreId))
		{
			return true;
		}
		var location = Collection.GetObject<Explore>(UnlockExploreId);
		if (location == null || location.Discover.Amount.IsFull())
		{
			return true;
		}

		return false;
	}

	protected virtual bool CanComplete()
	{
		return false;
	}

	protected virtual bool CanEnd()
	{
		// For example, an event in ENDED state that is not permanent can end. A completed event
		// with shut-down-on-complete can end in any state.
		return (m_CurrentState == LiveEventFlowState.ENDED && !m_IsPermanent) || (IsCompleted && m_ShutDownOnComplete);
	}

	protected virtual bool HasFlavor()
	{
		// Flavor needs the flag, ACTIVE state, a setting, and a projected time before the
		// setting's EndDateNew.
		return m_HasFlavor && (m_CurrentState == LiveEventFlowState.ACTIVE && m_Setting != null && Hourglass.ProjectedNow < m_Setting.EndDateNew);
	}

	protected virtual void CheckConditions(Explore explore, List<Person> people)
	{
		// Ignores its arguments and hands this event to the dispatcher after every explore work.
		LiveEventDispatcher.instance.StartLiveEvent(this);
	}

	protected virtual void BlacklistLocations(bool blacklist)
	{
		foreach (var explore in EventExplores)
		{
			var location = Collection.GetObject(explore);
			if (location == null)
				continue;

			// Locations already in the wanted state are skipped, so Blacklist is called only on a
			// change.
			if (location.IsBlacklisted() == blacklist)
				continue;

			location.Blacklist(blacklist);
		}
	}


	/// <summary>
	/// Records that the current phases have been shown, which clears MarkedForNew.
	/// </summary>
	public virtual void PlayNext()
	{
		if (m_SaveData == null)
		{
			return;
		}

		if (IsTeased)
		{
			m_SaveData.IsShownOnTease = true;
		}
		if (IsStarted)
		{
			m_SaveData.IsShownOnStarted = true;
		}

		Save();
	}

	public virtual bool MarkedForNew()
	{
		if (m_SaveData == null || IsEnded)
		{
			return false;
		}

		// For example, a teased event whose IsShownOnTease is false reports new until PlayNext
		// runs.
		var newLimbo = !m_SaveData.IsShownOnTease && IsTeased;
		var newStart = !m_SaveData.IsShownOnStarted && IsStarted;

		return newLimbo || newStart;
	}

	public virtual RectTransform GetMapTransform()
	{
		return new RectTransform();
	}

	/// <summary>
	/// A null list yields a fresh empty list; otherwise the serialized list itself is returned.
	/// </summary>
	public virtual List<Vector3> GetMapStamps()
	{
		if (m_MapStamps == null)
		{
			return new List<Vector3>();
		}

		return m_MapStamps;
	}


	public virtual List<Vector3> GetMapPoints()
	{
		if (m_MapPoints == null)
		{
			return new List<Vector3>();
		}

		return m_MapPoints;
	}

	public virtual List<Vector3> GetMapFOWs()
	{
		if (m_MapFOWs == null)
		{
			return new List<Vector3>();
		}

		return m_MapFOWs;
	}

	public virtual void Reward(string id, Base origin)
	{
	}

	/// <summary>
	/// An existing timer only switches its condition mode. Otherwise a new one is spawned from the
	/// "views" pool under the explore view content, then positioned and initialised with the
	/// current state.
	/// </summary>
	protected virtual void SpawnTimer(bool conditionOnly = false)
	{
		if(m_TimerBar != null)
		{
			m_TimerBar.SetCondition(conditionOnly);
			return;
		}
		m_TimerBar = PathologicalGames.PoolManager.Pools["views"].Spawn(m_TimerName, DriftwoodIsland.Game.ExploreView.GetContent()).GetComponent<LiveEventTimer>();
		m_TimerBar.rectTransform.anchoredPosition = m_TimerPosition;
		m_TimerBar.Init(m_TeaseTimerId, m_ActiveTimerId, UnlockExploreId, m_Setting, m_CurrentState, m_HasTimerInfo, m_TimerInfoContent, conditionOnly);
	}

	protected virtual void DespawnTimer()
	{
		if(m_TimerBar == null)
		{
			return;
		}
		// Returns the view to the pool and drops the reference, so the next SpawnTimer creates a
		// fresh one.
		PathologicalGames.PoolManager.Pools["views"].Despawn(m_TimerBar.transform);
		m_TimerBar = null;
	}
}
