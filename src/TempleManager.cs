/*
 * Runs the temple isle: loads and saves its progress as JSON under a string key, decides when the
 * isle appears, and lets the player spend sharp coral to clear stages for gem rewards. Start waits
 * for Game.IsReady; then Load fills m_Data before InitializeTemple reads it, and that order must
 * hold. Story choices carrying a temple command meta change the stage, unlock productions, start
 * the isle or complete it. A newer daily reward timestamp restarts the coral stages of a completed
 * temple. The spawned TempleIsleView mirrors the stage and the production mask, and it shows a
 * hand when the next stage is affordable.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using DriftwoodIsland;
using System;
using UnityEngine.Events;
using System.Collections;
using Random = UnityEngine.Random;
using DG.Tweening;

public class TempleManager : MonoBehaviour {
	/// <summary>
	/// Both lists are indexed by currentStage + 1, because a reset stage is -1. Stage -1 costs 300
	/// coral and pays 1 gem, and stage 3 costs 1200 coral and pays 10 gems; stage 4 has no entry
	/// and counts as the end.
	/// </summary>
	[NonSerialized]
	public List<float> TemplePrices = new List<float> { 300, 500, 700, 900, 1200 };
	[NonSerialized]
	public List<float> TempleRewards = new List<float> { 1, 2, 3, 5, 10 };
	[NonSerialized]
	private Vector2 m_IslePosition = new Vector2 { x = 1348, y = -460 };
	/// <summary>
	/// InitializeTemple checks these locations: any one unlocked marks the temple initialized, and
	/// all of them are locked once a third chamber fight is done.
	/// </summary>
	public List<string> explores = new List<string> {
		"explore_pier",
		"explore_court",
		"explore_chamber",
		"explore_gate",
		"explore_tree",
		"explore_tower"
	};
	private const string TEMPLE_TAG = "templeEvent";
	private const string TEMPLE_META = "templeCommand";
	public const string CORAL_ID = "part_temple_sharp_coral";
	public static TempleManager instance;
	[SerializeField]
	private TempleData m_Data;
	[SerializeField]
	private TempleIsleView IsleViewPrefab;

	private TempleIsleView m_IsleView;
	/// <summary>
	/// The only listener added here is CheckCorals, and the event is handed to the isle view with
	/// each ActivateProduction call.
	/// </summary>
	private UnityEvent m_OnCoralsChanged = new UnityEvent();

	/// <summary>
	/// Reads false while no isle view exists, including after DeleteSave.
	/// </summary>
	public bool MarkedForNew { get { return m_IsleView != null && m_IsleView.markedForNew; } }
	public bool IsInitialized { get { if (m_Data == null) return false; return m_Data.isInitialized; } }
	public bool IsCompleted { get { if (m_Data == null) return false; return m_Data.isCompleted; } }

	#region Init
	void Awake() {
		instance = this;
		m_OnCoralsChanged.AddListener(CheckCorals);
	}

	public void PlayNext () {
		m_IsleView.AnimateStart();
	}

	/// <summary>
	/// These listeners are removed in RestartOnForce before it calls Start again, so each handler
	/// stays subscribed once, and progress is read again from the save.
	/// </summary>
	void Start() {
		StoryManager.onChoice.AddListener(OnChoice);
		GlobalSettings.OnUpdate.AddListener(LoadTimeStamp);
		StartCoroutine(BeginLoad());
	}

	/// <summary>
	/// After this Save does nothing and the properties read false until Load builds data again.
	/// </summary>
	public void DeleteSave() {
		m_Data = null;
		if (m_IsleView != null) {
			m_IsleView.HardReset();
			GameObject.Destroy(m_IsleView.gameObject);
			m_IsleView = null;
		}
	}

	void StartTempleManager() {
		Load();
		InitializeTemple();
	}

	public void RestartOnForce() {
		StoryManager.onChoice.RemoveListener(OnChoice);
		GlobalSettings.OnUpdate.RemoveListener(LoadTimeStamp);
		Start();
	}

	IEnumerator BeginLoad() {
		yield return new WaitUntil(() => Game.IsReady);
		StartTempleManager();
	}

	void InitializeTemple() {
		// On a first run the temple counts as initialized as soon as any listed location is
		// unlocked.
		if (!m_Data.isInitialized) {
			foreach (string id in explores) {
				if(!Collection.GetObject<Location>(id).IsLocked()) {
					m_Data.isInitialized = true;
					Save();
					break;
				}
			}
		}
		Explore chamber = Collection.GetObject<Explore>("explore_chamber");
		if (chamber != null && chamber.Memory != null) {
			// A finished third fight on either side locks every listed location and marks the
			// temple completed, even on a fresh save.
			if (chamber.Memory.Contains("angel_fight_3_done") ||
				chamber.Memory.Contains("demon_fight_3_done")) {

				foreach (string locationID in explores) {
					Location exploreMap = Collection.GetObject<Location>(locationID);
					if (!exploreMap.IsLocked()) {
						exploreMap.Lock();
					}
				}
				m_Data.isInitialized = true;
				m_Data.isCompleted = true;
			}
		}
		if (m_Data.isInitialized) {
			// 7 sets bits 0 to 2 of the mask that OnChoice builds with Pow(2, n).
			if(m_Data.productionsUnlocked != 7) {
				m_Data.productionsUnlocked = 7;
				Save();
			}
			InitializeIsland();
		} else {
			Explore delta = Collection.GetObject<Explore>("explore_delta");
			// While the temple is not initialized, reaching 95% of explore_delta's maximum (190 of
			// 200, say) creates the intro story and spawns the isle; isInitialized stays false
			// until a start command.
			if (delta.Amount.RawCurrent >= (delta.Amount.Max * 0.95f) && m_Data.isInitialized == false) {
				StoryManager.CreateStory("story_temple_intro", delta);
				InitializeIsland();
			}
		}
	}

	/// <summary>
	/// Shows the hand only on a completed temple whose next stage is affordable. At stage 0 the
	/// next price is TemplePrices[1] = 500, so 480 coral hides the hand and 500 shows it; stages
	/// above 3 have no next price and hide it.
	/// </summary>
	public void CheckCorals() {
		if (m_IsleView == null)
			return;

		if (IsCompleted == false || m_Data.currentStage > 3) {
			m_IsleView.showHand = false;
			m_IsleView.RefreshHand();
			return;
		}

		float coral = Collection.GetObject<Item>(CORAL_ID).Amount.Current;
		if (coral >= TemplePrices[m_Data.currentStage + 1]) {
			m_IsleView.showHand = true;
		} else {
			m_IsleView.showHand = false;
		}
		m_IsleView.RefreshHand();
	}

	/// <summary>
	/// A daily reward timestamp newer than the stored one restarts a completed temple and is then
	/// stored, so each new timestamp causes one reset; a zero timestamp or missing data is ignored.
	/// </summary>
	void LoadTimeStamp() {
		if (Game.IsReady && Hourglass.IsEnforced) {
			DailyRewardData daily = new DailyRewardData();
			JsonUtility.FromJsonOverwrite(GlobalSettings.GetString("dailyRewardData"), daily);

			if (daily.timestamp != 0 && m_Data != null && daily.timestamp > m_Data.timeStamp) {
				if (m_Data.isCompleted) {
					ResetEndgame();
				}
				m_Data.timeStamp = daily.timestamp;
				Save();
			}
		}
	}

	void SpawnIsland() {

		// Returning early keeps repeated InitializeIsland calls on a single isle.
		if (m_IsleView != null)
			return;

		m_IsleView = Instantiate(IsleViewPrefab, Game.ExploreView.GetContent());
		m_IsleView.onClick.AddListener(EndGameIncrease);
		m_IsleView.rectTransform.anchoredPosition = m_IslePosition;
		// As the first sibling the isle is drawn first, behind the other explore content.
		m_IsleView.transform.SetAsFirstSibling();
	}

	void InitializeIsland() {
		SpawnIsland();

		// A completed temple gets its endgame view before Init and afterwards only refreshes the
		// hand; an unfinished one shows its stage.
		if (m_Data.isCompleted) {
			if (m_Data.productionsUnlocked != 7) {
				m_Data.productionsUnlocked = 7;
				Save();
			}
			m_IsleView.ResetEndgame(true);
		}
		m_IsleView.Init(m_Data.currentStage);
		m_IsleView.ActivateProduction(m_Data.productionsUnlocked, m_OnCoralsChanged);
		if (m_Data.isCompleted == false) {
			m_IsleView.SetStage(m_Data.currentStage, false);
		} else {
			CheckCorals();
		}
	}

	public void SetStage(int stage) {
		m_IsleView.SetStage(stage, false);
		m_Data.currentStage = stage;
		Save();
	}

	public void ResetEndgameDebug() {
		ResetEndgame();
	}


	/// <summary>
	/// Stage -1 makes the next purchase use index 0 of the price and reward lists; the caller
	/// saves.
	/// </summary>
	void ResetEndgame() {
		m_Data.currentStage = -1;
		m_IsleView.ResetEndgame(false);
	}

	void StartEndgame() {
		// Running LoadTimeStamp first stores the current daily timestamp, so only a later one
		// triggers the next reset.
		LoadTimeStamp();
		ResetEndgame();
		Save();
	}
	#endregion

	/// <summary>
	/// Acts only when the choice content is a dictionary holding a Story under origin and also a
	/// meta key. Any exception in the command handling is swallowed, so earlier steps of a failing
	/// command stay applied.
	/// </summary>
	void OnChoice(StoryChoice choice) {
		Story origin = null;
		object tmp;
		Dictionary<string, object> data = choice.content as Dictionary<string, object>;
		if (data != null && data.TryGetValue("origin", out tmp))
			origin = tmp as Story;

		if (origin == null) {
			return;
		}
		if (data != null && data.ContainsKey("meta")) {
			try {
				object meta = choice.GetMeta(TEMPLE_META);
				if (meta != null) {
					Dictionary<string, object> tmpMeta = meta as Dictionary<string, object>;
					object _command = null;
					if (tmpMeta.TryGetValue("command", out _command)) {
						switch(_command as string) {
							case "setStage":
								object _id;
								string value1;
								if (tmpMeta.TryGetValue("id", out _id)) {
									value1 = _id as string;
									int stage = -99;
									// A non-numeric id leaves the stage unchanged.
									if (int.TryParse(value1, out stage)) {
										m_Data.currentStage = stage;
										Save();
										m_IsleView.SetStage(m_Data.currentStage, false);
									}
								}
								break;
							case "unlockProduction":
								if (tmpMeta.TryGetValue("id", out _id)) {
									value1 = _id as string;
									// Each numeric part n of an id adds 2^n to the mask; for
									// example 0_2 adds 1 + 4 = 5.
									string[] types = value1.Split('_');
									int production = -99;
									foreach (string type in types) {
										if (int.TryParse(type, out production)) {
											m_Data.productionsUnlocked += Pow(2, production);
										}
									}
									if (production != -99) {
										Save();
										m_IsleView.ActivateProduction(m_Data.productionsUnlocked, m_OnCoralsChanged);
									}
								}
								break;

							case "start":
								// The isle spawns before the flag is set and saved.
								InitializeIsland();
								m_Data.isInitialized = true;
								Save();
								break;
							case "complete":
								// The flag is set before StartEndgame so that the following reset
								// and save keep it.
								m_Data.isCompleted = true;
								StartEndgame();
								break;
						}
					}
				}
			}
			catch (Exception) {
			}
		}
	}

	/// <summary>
	/// Integer power by repeated multiplication; an x of 0 or less gives 1, and Pow(2, 3) = 8.
	/// </summary>
	private int Pow(int a, int x) {
		int result = 1;
		for (int _a = 0; _a < x; _a++) {
			result *= a;
		}
		return result;
	}

	/// <summary>
	/// Below stage 4 the next price is charged through the shop. On success the stage rises, the
	/// gem reward is animated, granted and toasted, progress is saved, and the hand is checked
	/// again.
	/// </summary>
	public void EndGameIncrease() {
		if (m_Data.currentStage < 4) {
			ItemModifier modifier = new ItemModifier();
			modifier.Item = Collection.GetObject<Item>(CORAL_ID);
			modifier.Current = -TemplePrices[m_Data.currentStage + 1];
			float gemReward = TempleRewards[m_Data.currentStage + 1];
			if (ShopManager.instance.TryToPay(modifier, "Clear temple")) {
				m_Data.currentStage++;

				m_IsleView.SetStage(m_Data.currentStage);

				AnimationSequence.AnimateIcon(Collection.GetObject<Resource>("resource_gem"), m_IsleView.target, Game.BuildView.transform as RectTransform, (int)gemReward);
				Resource gem = Collection.GetObject<Resource>("resource_gem");
				gem.Change(new Change {current = gemReward }, ResourceChangeType.Gain, "Gem reward Temple");
				ToastView.AddToastMessage(string.Format(Localization.Get(569) + " {0} <sprite name=geS>", gemReward), 1.5f);
				Save();
				PlayNext();
				CheckCorals();
			} else {
				float coralAmount = Collection.GetObject<Item>(CORAL_ID).Amount.Current;
				// The toast shows the coral held, rounded up, against the price.
				ToastView.AddToastMessage(string.Format(Localization.Get(748) + " {0} / {1}", Mathf.CeilToInt(coralAmount), TemplePrices[m_Data.currentStage + 1]), 1.5f);
			}
		} else {
			// At stage 4 the toast counts down to the next 00:05 on the projected clock: at 00:03
			// that is two minutes away today, while at 00:10 or 14:00 it is 00:05 tomorrow.
			if (Hourglass.IsEnforced) {
				DateTime today = Hourglass.ProjectedNow.Date;
				DateTime midday;
				if (Hourglass.ProjectedNow.Hour < 1) {
					if (Hourglass.ProjectedNow.Minute >= 5) {
						midday = today.AddDays(1).AddMinutes(5);
					} else {
						midday = today.AddMinutes(5);
					}
				} else {
					midday = today.AddDays(1).AddMinutes(5);
				}
				TimeSpan ts = midday - Hourglass.ProjectedNow;

				ToastView.AddToastMessage(Localization.Get(749) + ts.ToString(false, true, true), 2.5f);
			} else {
				ToastView.AddToastMessage(Localization.Get(677), 2.5f);
			}
		}
	}

	#region Save & Load
	public void Save() {
		if (m_Data == null)
			return;

		string dataJson = JsonUtility.ToJson(m_Data);

		// Only JSON that parses back into TempleData is written.
		if (TestData(dataJson) == false) {
			return;
		}

		Collection.TrySetString(TEMPLE_TAG, dataJson);
	}

	bool TestData(string dataJson) {
		TempleData data = null;
		try {
			data = JsonUtility.FromJson<TempleData>(dataJson);
		}
		catch (Exception) {
			return false;
		}
		if (data == null)
			return false;

		return true;
	}

	void Load() {
		TempleData data = null;
		string dataJson = null;
		if (Collection.TryGetString(TEMPLE_TAG, out dataJson)) {
			try {
				data = JsonUtility.FromJson<TempleData>(dataJson);
			}
			catch (Exception e) {
				Debug.LogError(e);
			}
		}

		// A missing or unparsable save gives fresh default data, so m_Data is never null after
		// Load.
		if (data == null) {
			m_Data = new TempleData();
		} else {
			m_Data = data;
		}
	}
	#endregion
}
