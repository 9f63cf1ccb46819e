/*
 * Runs a recurring hunt: a generated explore spot with an enemy story that the player fights tier
 * by tier, inside a time window computed from saved start and end times. Start only subscribes to
 * events. Each OnGameReady restarts WaitForGameLoad, which waits for the game and settings,
 * unlocks the hunt feature, calls Load, then starts a one-second Tick loop. Load hands data
 * through onDataLoad to OnDataLoad, and Process either adopts an existing hunt explore or spawns
 * one with a story. Ending choices of that story go to OnStoryChoice, which grants the reward and
 * advances the tier or level. Tick rebuilds the state and reschedules when a window runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class HuntManager : MonoBehaviour
{
    /// <summary>
    /// Key in a choice's content dictionary, read only when the content has no "meta" key; its
    /// value is cast straight to StoryRewardItem.
    /// </summary>
    public const string HUNT_PAYLOAD = "huntPayload";

    /// <summary>
    /// Set in Awake; the static API, apart from GetState, reads it without a null check.
    /// </summary>
    public static HuntManager instance;

    /// <summary>
    /// Load's only way of handing data to OnDataLoad, which stores it and calls Process.
    /// </summary>
    private static HuntDataEvent onDataLoad = new HuntDataEvent();
    /// <summary>
    /// Raised at the end of each Save that actually writes data.
    /// </summary>
    private static HuntDataEvent onDataSave = new HuntDataEvent();
    /// <summary>
    /// Raised by Spawn and Process after the explore or data changes.
    /// </summary>
    private static HuntDataEvent onDataChange = new HuntDataEvent();
    /// <summary>
    /// Raised by Spawn and at the end of Tick, except when Tick takes the Over path, which returns
    /// early.
    /// </summary>
    public static HuntStateEvent onStateChange = new HuntStateEvent();

    /// <summary>
    /// Key under which Save writes, and Load reads, the HuntData JSON in Collection's string
    /// storage.
    /// </summary>
    private static readonly string HUNT_SAVE_KEY = "huntSettings";

    #region Private

    /// <summary>
    /// Stays null until UpdateSettings parses valid JSON; WaitForGameLoad waits for it through
    /// CheckSettings.
    /// </summary>
    private HuntSettings _settings;
    private HuntData _data;

    /// <summary>
    /// Threshold compared in CheckToActivate with Progress() of the discover amount of the
    /// unlockLocationId explore.
    /// </summary>
    [SerializeField] private float unlockPercent = 0.2f;
    [SerializeField] private string unlockLocationId;
    /// <summary>
    /// Ids of locations that are unlocked when the hunt feature turns on.
    /// </summary>
    [SerializeField] private List<string> unlockAllLocations = new List<string>();

    /// <summary>
    /// Replaced on every Tick by HuntState.Create; until the first Tick it holds Offline.
    /// </summary>
    private HuntState _state = HuntState.Offline;
    private HuntExplore _huntExplore;

    /// <summary>
    /// Set only on the first-unlock path of WaitForGameLoad; while it is null,
    /// UpdateDescriptionText does nothing.
    /// </summary>
    private Explore _conditionExplore;
    [SerializeField] private TextMeshProUGUI conditionText;

    /// <summary>
    /// Parallel to rewardBuildings: the part at index i is offered only while building i is not
    /// full, so rewardParts needs at least as many entries as rewardBuildings.
    /// </summary>
    [SerializeField] private List<string> rewardParts     = new List<string>();
    [SerializeField] private List<string> rewardBuildings = new List<string>();

    #endregion

    #region Coroutines

    /// <summary>
    /// Kept so a running coroutine can be stopped before a new one starts, which keeps at most one
    /// load sequence and one tick loop alive.
    /// </summary>
    private IEnumerator _waitForGameLoad;
    private IEnumerator _tick;
    private const float _tickWaitSeconds = 1;

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        // Re-renders the condition text when the language changes; OnDisable removes the same
        // listener again.
        Localization.OnUpdate.AddListener(UpdateDescriptionText);
    }

    private void OnDisable()
    {
        Localization.OnUpdate.RemoveListener(UpdateDescriptionText);
    }

    private void UpdateDescriptionText()
    {
        if (_conditionExplore == null)
        {
            return;
        }

        // The localized entry is a format string whose single placeholder takes the condition
        // location's title.
        conditionText.text = string.Format(Localization.Get(644), _conditionExplore.DescriptionInfo.Title);
    }

    #endregion

    #region API

    /// <summary>
    /// Throws if instance is not set yet, and returns null until Process has adopted or spawned an
    /// explore.
    /// </summary>
    public static HuntExplore GetCurrentHunt()
    {
        return instance._huntExplore;
    }

    public static HuntState GetState()
    {
        if (instance == null)
        {
            // Returns default(HuntState) when no manager exists, so callers get a value before
            // Awake runs.
            return default;
        }

        return instance._state;
    }

    public static void ForceUpdate()
    {
        instance.OnHourglassCheck();
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Nothing starts here. Real work begins when Game.OnGameChanged fires OnGameReady.
    /// </summary>
    public void Start()
    {
        GlobalSettings.OnUpdate.AddListener(UpdateSettings);

        onDataLoad.AddListener(OnDataLoad);
        onDataSave.AddListener(OnDataSave);

        Hourglass.onHourglassCheck.AddListener(OnHourglassCheck);
        Game.OnGameChanged.AddListener(OnGameReady);

        StoryManager.onChoice.AddListener(OnStoryChoice);
    }

    /// <summary>
    /// Handles only ending choices of stories whose "origin" is a Story placed on the current hunt
    /// explore. The reward is read from the "huntEnd" meta written by CreateStory or from a
    /// HUNT_PAYLOAD object. After granting it, the method moves to the next tier or, on the last
    /// tier, to the next level.
    /// </summary>
    private void OnStoryChoice(StoryChoice choice)
    {
        if (!choice.HasFlag(ChoiceType.End))
        {
            return;
        }

        object storyObj;

        Story story = null;
        Dictionary<string, object> choiceContent = choice.content as Dictionary<string, object>;
        if (choiceContent != null && choiceContent.TryGetValue("origin", out storyObj))
        {
            story = storyObj as Story;
        }

        if (story == null)
        {
            return;
        }

        // Stories from any other location are ignored, so only hunt stories change hunt progress.
        if (_huntExplore == null || _huntExplore != story.Location)
        {
            return;
        }

        StoryRewardItem huntRewardItem;
        huntRewardItem = new StoryRewardItem();

        // The meta values arrive as strings, which are the attributes CreateStory appends to the
        // //meta node under key "huntEnd". A parse failure is caught, and the item is granted with
        // whatever fields were set before it.
        if (choiceContent != null && choiceContent.ContainsKey("meta"))
        {
            try
            {
                object huntEnd = choice.GetMeta("huntEnd");
                if (huntEnd == null)
                {
                    // Without huntEnd meta the method leaves before any reward, tier change or
                    // save.
                    return;
                }

                var data = huntEnd as Dictionary<string, object>;
                object val;
                if (data.TryGetValue("type", out val))
                {
                    // Parsing ignores case; CreateStory writes Type.ToString(), so the value
                    // round-trips.
                    huntRewardItem.Type = (StoryRewardType)Enum.Parse(typeof(StoryRewardType), val as string, true);
                }

                if (data.TryGetValue("chance", out val))
                {
                    huntRewardItem.Chance = int.Parse(val as string);
                }

                if (data.TryGetValue("amount", out val))
                {
                    huntRewardItem.Amount = int.Parse(val as string);
                }

                if (data.TryGetValue("id", out val))
                {
                    huntRewardItem.Id = val as string;
                }
            }
            catch (Exception e)
            {
            }
        }
        else if (choiceContent != null && choiceContent.TryGetValue(HUNT_PAYLOAD, out object _huntRewardItem))
        {
            // A direct cast, so a payload of another type throws InvalidCastException here.
            huntRewardItem = (StoryRewardItem)_huntRewardItem;
        }

        // When neither path filled it, the freshly constructed item is granted as it stands.
        GainReward(huntRewardItem);

        // Marks that the player engaged this window; if the window then runs out, Tick passes 2 to
        // LevelDown instead of 0.
        _data.TriedToFight = true;
        // Next raises the tier and sets IsComplete once it passes 3.
        Next();

        if (!_data.IsComplete)
        {
            // The next tier's story goes on the same location with the same people; for example, a
            // tier 1 win leads to a tier 2 story.
            Story huntIntro = CreateStory(_data.Level, _data.Tier, _data.Enemy.Id, story.Location, story.People);
            Collection.AddStory(huntIntro.Id, huntIntro);
            Save(_data);
            Process();
        }
        else
        {
            // The count sent includes the kill Next has just recorded for this enemy.
            AchievementManager.TriggerEvent(
                EventTrigger.HUNT,
                null,
                UniqueKills,
                false
            );
            // Completion path: the level goes up and a new enemy is picked at tier 1. MarkTime
            // without skipWait puts the next window after the cooldown. Clearing TriedToFight
            // keeps that window's expiry from costing levels, and Despawn followed by Process
            // replaces the explore with one for the new enemy.
            LevelUp(1);
            MarkTime(_data);
            _data.TriedToFight = false;
            Save(_data);
            Despawn();
            Process();
        }

        Game.Instance.ScheduleAutoSave();
    }

    #endregion

    #region Events

    /// <summary>
    /// Each game change stops both coroutines and reruns the whole load sequence, so data is read
    /// again from the current game.
    /// </summary>
    private void OnGameReady(bool isReady)
    {
        if (_tick != null)
        {
            StopCoroutine(_tick);
            _tick = null;
        }

        if (_waitForGameLoad != null)
        {
            StopCoroutine(_waitForGameLoad);
            _waitForGameLoad = null;
        }

        StartCoroutine(_waitForGameLoad = WaitForGameLoad());
        UpdateSettings();
    }

    private void OnHourglassCheck()
    {
    }

    #endregion

    #region Logic

    /// <summary>
    /// Parses the JSON settings. The second counts are converted to TimeSpan because JsonUtility
    /// fills only serializable fields, not TimeSpan properties. Empty or invalid JSON keeps the
    /// previous settings.
    /// </summary>
    private void UpdateSettings()
    {
        string huntSettings = GlobalSettings.GetString("huntSettings");

        if (string.IsNullOrEmpty(huntSettings))
        {
            return;
        }

        try
        {
            HuntSettings newSettings = JsonUtility.FromJson<HuntSettings>(huntSettings);
            if (newSettings != null)
            {
                _settings = newSettings;
                _settings.HuntCooldown = TimeSpan.FromSeconds(_settings._huntCooldown);
                _settings.HuntDuration = TimeSpan.FromSeconds(_settings._huntDuration);
                _settings.SetAllEnemies();
            }
        }
        catch (Exception e)
        {
        }
    }

    private bool CheckSettings()
    {
        return _settings != null;
    }

    /// <summary>
    /// Every game system the hunt depends on must be loaded, and no save or upgrade may be running,
    /// before anything else proceeds.
    /// </summary>
    private bool CheckCondition()
    {
        return Game.Instance != null &&
               Game.IsReady &&
               !Game.IsSaving &&
               Loader.Instance != null &&
               Collection.IsGameDataLoaded &&
               Collection.IsCookBookLoaded &&
               !Collection.DoUpgrade &&
               Hourglass.IsChecked;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true when the Hourglass is enforced and
    /// progress has reached unlockPercent, or when UseHunt is already set. For example, with
    /// enforced time, progress 0.25 against 0.2 gives true.
    /// </summary>
    private bool CheckToActivate()
    {
        return
            Hourglass.IsEnforced &&
            _conditionExplore.Discover.Amount.Progress() >= unlockPercent ||
            Collection.World.UseHunt;
    }

    private IEnumerator WaitForGameLoad()
    {
        yield return new WaitUntil(CheckCondition);

        yield return new WaitUntil(CheckSettings);

        // First-time path: show the condition text, wait for the unlock condition, then unlock,
        // create the intro story and hide the text. The other path only restores unlocks for a
        // game where the hunt is already on.
        if (!Collection.World.UseHunt)
        {
            _conditionExplore = Collection.GetObject<Explore>(unlockLocationId);

            if (!conditionText.gameObject.activeSelf)
            {
                conditionText.gameObject.SetActive(true);
                UpdateDescriptionText();
            }

            // May wait a long time; Load and Tick do not run until it passes, so no hunt exists
            // before unlock.
            yield return new WaitUntil(CheckToActivate);

            Collection.World.UseHunt = true;

            foreach (string unlockAllLocation in unlockAllLocations)
            {
                Base unlockLocation = Collection.GetObject(unlockAllLocation);
                // Unlocks without checking, unlike the other branch, which unlocks only locations
                // that are still locked.
                unlockLocation.Unlock();
            }

            Build collectionBuilding = Collection.GetObject<Build>("build_collection");
            StoryManager.CreateStory("story_hunt_intro", collectionBuilding);

            if (conditionText.gameObject.activeSelf)
            {
                conditionText.gameObject.SetActive(false);
            }

            Game.BuildView.Refresh();
        }
        else
        {
            if (conditionText.gameObject.activeSelf)
            {
                conditionText.gameObject.SetActive(false);
            }

            Collection.World.UseHunt = true;

            foreach (string unlockAllLocation in unlockAllLocations)
            {
                Base unlockLocation = Collection.GetObject(unlockAllLocation);

                if (unlockLocation.IsLocked())
                {
                    unlockLocation.Unlock();
                }
            }

            Game.BuildView.Refresh();
        }

        // Runs after CheckSettings has passed, which Load needs for RandomEnemy on fresh data.
        Load();

        if (_tick != null)
        {
            StopCoroutine(_tick);
            _tick = null;
        }

        StartCoroutine(_tick = TickWait());
    }

    /// <summary>
    /// Tick runs once right away and then about once a second; one WaitForSeconds object is reused
    /// for every wait.
    /// </summary>
    private IEnumerator TickWait()
    {
        WaitForSeconds waitSeconds = new WaitForSeconds(_tickWaitSeconds);

        while (true)
        {
            Tick();

            yield return waitSeconds;
        }
    }

    /// <summary>
    /// Moves both start and end earlier by the time left, so the wait ends now and the window keeps
    /// its length. For example, with 30 minutes left, both move 30 minutes back. Tick then rebuilds
    /// the state from the shifted times.
    /// </summary>
    public static void RushFull(ItemModifier mod)
    {
        if (instance._state.Type == HuntStateType.Waiting)
        {
            instance._state.Data.HuntEnd = instance._state.Data.HuntEnd.Add(instance._state.TimeRemaining.Negate());
            instance._state.Data.HuntStart = instance._state.Data.HuntStart.Add(instance._state.TimeRemaining.Negate());
            instance.Save(instance._data);
            instance.Tick();
        }
    }

    /// <summary>
    /// Moves both times earlier by half the time left; 30 minutes left becomes 15. The tick
    /// division truncates toward zero.
    /// </summary>
    public static void RushHalf(ItemModifier mod)
    {
        if (instance._state.Type == HuntStateType.Waiting)
        {
            instance._state.Data.HuntEnd =
                instance._state.Data.HuntEnd.AddTicks(instance._state.TimeRemaining.Negate().Ticks / 2);
            instance._state.Data.HuntStart = instance._state.Data.HuntStart.AddTicks(instance._state.TimeRemaining.Negate().Ticks / 2);
            instance.Save(instance._data);
            instance.Tick();
        }
    }

    /// <summary>
    /// Adds kills to the first enemy spawn whose Id matches, indexed by its Uid. Nothing happens
    /// without data, without settings or with no match. KillCount must already reach that Uid,
    /// which Tick's padding provides.
    /// </summary>
    public static void AddMonsterKills(string id, int kills)
    {
        if (instance._data != null && instance._settings != null)
        {
            foreach (EnemySpawn enemySpawn in instance._settings.Enemies)
            {
                if (enemySpawn.Id == id)
                {
                    instance._data.KillCount[enemySpawn.Uid] += kills;
                    break;
                }
            }
        }
    }

    private void Tick()
    {
        if (_settings == null || _data == null)
        {
            return;
        }

        // Pads KillCount up to the enemy count so that indexing by enemy Uid stays in range after
        // settings add enemies.
        if (_settings.AllEnemies.Count > _data.KillCount.Count)
        {
            while (_data.KillCount.Count < _settings.AllEnemies.Count)
            {
                _data.KillCount.Add(0);
            }
        }

        // The previous type is kept so the Waiting to Active switch can be detected after the
        // rebuild.
        HuntStateType oldType = _state.Type;
        _state = HuntState.Create(
            _data,
            _settings,
            Hourglass.ProjectedNow,
            _data.HuntStart,
            _data.HuntEnd,
            _settings.HuntCooldown,
            _settings.HuntDuration
        );

        if (oldType == HuntStateType.Waiting && _state.Type == HuntStateType.Active)
        {
            // Flags the explore as new when a hunt window opens.
            _huntExplore.IsNew = true;
        }

        // The window ran out before the hunt was complete. The level drops by 2 if the player
        // fought, otherwise by 0, which still resets the tier and picks a new enemy. If end plus
        // cooldown has already passed, for example after a long offline time, a new window starts
        // now; otherwise it starts when the cooldown ends.
        if (_state.Type == HuntStateType.Over)
        {
            LevelDown(_data.TriedToFight ? 2 : 0);
            _data.TriedToFight = false;
            if (_data.HuntEnd.Add(_settings.HuntCooldown) < Hourglass.ProjectedNow)
            {
                MarkTime(_data, true);
            }
            else
            {
                MarkTimeDuring(_data);
            }

            _state = HuntState.Create(
                _data,
                _settings,
                Hourglass.ProjectedNow,
                _data.HuntStart,
                _data.HuntEnd,
                _settings.HuntCooldown,
                _settings.HuntDuration
            );
            Save(_data);
            Despawn();
            Process();
            return;
        }

        // While the Hourglass is not enforced, the hunt explore's works are cancelled and it is
        // blacklisted; once time is enforced again the blacklist is lifted. The view refreshes
        // only when the blacklist changes.
        if (!Hourglass.IsEnforced)
        {
            Work.Cancel(_huntExplore);
            if (!_huntExplore.IsBlacklisted())
            {
                _huntExplore.Blacklist();

                // Cancel any works currently attached to this explore.
                if (_huntExplore != null)
                {
                    Work.Cancel(_huntExplore);
                }

                // refresh explore
                Game.ExploreView.Refresh();
            }
        }
        else if (_huntExplore.IsBlacklisted())
        {
            _huntExplore.Blacklist(false);
            Game.ExploreView.Refresh();
        }

        onStateChange.Invoke(_state);
    }

    private void OnValidate()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (!Game.IsLoaded)
        {
            return;
        }
    }

    /// <summary>
    /// Builds a hunt story from the recipe "story_hunt_template_{tier}". It writes enemy id and
    /// stats, level and tier, and the reward on both the huntend and meta nodes, then the win text
    /// and the win image. The Story comes from the factory and is added to the location. The
    /// template must contain every node selected here. Returns null if the factory creates nothing.
    /// </summary>
    private Story CreateStory(int level, int tier, string enemyId, Location location, List<Person> people = null)
    {
        Guid uuid = Guid.NewGuid();
        EnemySettings enemySettings = _settings.Create(tier, level);

        //  Prepare Content
        Recipe template = null;
        string templateKey = $"story_hunt_template_{tier}";
        Collection.CookBook.Recipes.TryGetValue(templateKey, out template);

        // The reward is chosen when the story is created and stored in its XML, so the text shown
        // and the reward granted on winning are the same.
        StoryRewardItem item = GenerateReward(tier);
        XmlDocument xml = Collection.Factory.CreateXmlDocument(template.Content);

        XmlNode imageNode = xml.SelectSingleNode("//image");
        if (imageNode.Attributes["id"] != null)
        {
            imageNode.Attributes["id"].Value = enemyId;
        }

        XmlNode enemyNode = xml.SelectSingleNode("//fight/enemy");

        enemyNode.SelectSingleNode("./@id").Value = enemyId;

        enemyNode.SelectSingleNode("./power/@max").Value = enemySettings.FightSkillMax.ToString();
        enemyNode.SelectSingleNode("./power/@current").Value = enemySettings.FightSkillCurrent.ToString();

        enemyNode.SelectSingleNode("./toughness/@max").Value = enemySettings.EnergyMax.ToString();
        enemyNode.SelectSingleNode("./toughness/@current").Value = enemySettings.EnergyCurrent.ToString();

        // A percent chance becomes a fraction; 25 is written as 0.25.
        enemyNode.SelectSingleNode("./settings/@roll").Value = (enemySettings.Chance / 100f).ToString();

        XmlAttribute levelAttribute = xml.CreateAttribute("level");
        levelAttribute.Value = level.ToString();
        enemyNode.Attributes.Append(levelAttribute);

        XmlAttribute tierAttribute = xml.CreateAttribute("tier");
        tierAttribute.Value = tier.ToString();
        enemyNode.Attributes.Append(tierAttribute);

        XmlNode rewardNode = xml.SelectSingleNode("//huntend");

        XmlAttribute typeAttribute1 = xml.CreateAttribute("type");
        typeAttribute1.Value = item.Type.ToString();
        rewardNode.Attributes.Append(typeAttribute1);

        XmlAttribute chanceAttribute1 = xml.CreateAttribute("chance");
        chanceAttribute1.Value = item.Chance.ToString();
        rewardNode.Attributes.Append(chanceAttribute1);

        XmlAttribute amountAttribute1 = xml.CreateAttribute("amount");
        amountAttribute1.Value = item.Amount.ToString();
        rewardNode.Attributes.Append(amountAttribute1);

        XmlAttribute idAttribute = xml.CreateAttribute("id");
        idAttribute.Value = item.Id;
        rewardNode.Attributes.Append(idAttribute);

        // Same reward attributes as huntend, plus key "huntEnd", which OnStoryChoice reads back
        // through GetMeta.
        XmlNode metaNode = xml.SelectSingleNode("//meta");

        XmlAttribute typeAttribute = xml.CreateAttribute("type");
        typeAttribute.Value = item.Type.ToString();
        metaNode.Attributes.Append(typeAttribute);

        XmlAttribute chanceAttribute = xml.CreateAttribute("chance");
        chanceAttribute.Value = item.Chance.ToString();
        metaNode.Attributes.Append(chanceAttribute);

        XmlAttribute amountAttribute = xml.CreateAttribute("amount");
        amountAttribute.Value = item.Amount.ToString();
        metaNode.Attributes.Append(amountAttribute);

        XmlAttribute idAttribute1 = xml.CreateAttribute("id");
        idAttribute1.Value = item.Id;
        metaNode.Attributes.Append(idAttribute1);

        XmlAttribute keyAttribute = xml.CreateAttribute("key");
        keyAttribute.Value = "huntEnd";
        metaNode.Attributes.Append(keyAttribute);

        //  <win>
        int i18nKeyLocalized = 0;
        // If the description carries a numeric i18n key, its localized text is used and the
        // attributes are removed. The text's {0} placeholder is then filled with the reward's
        // amount and name, for example "3x" followed by the name.
        XmlNode winNode = xml.SelectSingleNode("//win/story/textBlock/description");
        if (winNode != null)
        {
            if (winNode.Attributes["i18n"] != null)
            {
                int.TryParse(winNode.Attributes["i18n"].Value, out i18nKeyLocalized);
                winNode.Attributes.RemoveAll();
            }

            string winText = i18nKeyLocalized != 0 ? Localization.Get(i18nKeyLocalized) : winNode.InnerText;
            string rewardText = string.Empty;
            string rewardQuantityText = string.Empty;
            Item rewardItem = null;

            // Pearls and potions use fixed localized names, parts use the item's title, and every
            // other type goes through the DisplayUtil overload with extra options and no "x".
            switch (item.Type)
            {
                case StoryRewardType.Pearl:
                    rewardText = Localization.Get(676);
                    rewardQuantityText = $"{DisplayUtil.ToString(item.Amount)}x {rewardText}";
                    break;
                case StoryRewardType.Potion:
                    rewardText = Localization.Get(154);
                    rewardQuantityText = $"{DisplayUtil.ToString(item.Amount)}x {rewardText}";
                    break;
                case StoryRewardType.Part:
                    rewardItem = Collection.GetObject<Item>(item.Id);
                    rewardText = rewardItem.DescriptionInfo.TitleId > 0
                        ? Localization.Get(rewardItem.DescriptionInfo.TitleId)
                        : rewardItem.DescriptionInfo.Title;
                    rewardQuantityText = $"{DisplayUtil.ToString(item.Amount)}x {rewardText}";
                    break;
                default:
                    rewardItem = Collection.GetObject<Item>(item.Id);
                    rewardText = rewardItem.DescriptionInfo.TitleId > 0
                        ? Localization.Get(rewardItem.DescriptionInfo.TitleId)
                        : rewardItem.DescriptionInfo.Title;
                    rewardQuantityText = $"{DisplayUtil.ToString(item.Amount, 0f, true, false, true)} {rewardText}";
                    break;
            }

            winNode.InnerText = string.Format(winText, rewardQuantityText);
        }

        XmlNode imageNode2 = xml.SelectSingleNode("//win/story/textBlock/image");
        // Shows the reward item's icon in the win block.
        if (imageNode2.Attributes["id"] != null)
        {
            imageNode2.Attributes["id"].Value =
                Collection.GetIcon(item.Id, Collection.IconType.Id)
                    .name;
        }

        // New recipe with the template's group and the edited XML.
        Recipe recipe = new Recipe
        {
            Group = template.Group,
            Content = Collection.Factory.CreateXmlString(xml)
        };

        //  Create the Story
        Base @base = Collection.Factory.Create(recipe);
        if (@base == null)
        {
            return null;
        }

        Story storyStory = @base as Story;

        // Generated stories get a fresh "story_"+guid id and point back to their location, which
        // is how OnStoryChoice matches them to the hunt.
        storyStory.Generated = "Hunt";
        storyStory.Location = location;
        storyStory.Progress = 0f;
        storyStory.People = people;
        storyStory.Id = $"story_{uuid}";

        location.AddStory(storyStory);

        return storyStory;
    }

    /// <summary>
    /// Picks a reward for a tier from settings Reward[tier - 1], so tier 1 uses index 0. Holiday
    /// rewards are added while the "xmas" event is started and not ended. Unusable entries are then
    /// dropped, one entry is drawn by weight, and its Id is resolved.
    /// </summary>
    private StoryRewardItem GenerateReward(int tier)
    {
        StoryReward storyReward = _settings.Reward[tier - 1];

        List<StoryRewardItem> rewardsList = new List<StoryRewardItem>(storyReward.Rewards);

        XmasRewards xmasRewards = LiveEventDispatcher.instance.GetXmasRewards();
        LiveEventBase xmasEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
        if (xmasRewards != null && xmasEvent != null && xmasEvent.SaveData.IsStarted && !xmasEvent.SaveData.IsEnded)
        {
            rewardsList.AddRange(xmasRewards.GetHunt());
        }

        // The list is walked backward so RemoveAt does not skip entries. Essence goes when essence
        // is off; parts go when every reward building is full, which also holds for an empty
        // rewardBuildings list.
        for (int i = rewardsList.Count - 1; i >= 0; i--)
        {
            switch (rewardsList[i].Type)
            {
                case StoryRewardType.Essence:
                {
                    if (!Collection.World.UseEssence)
                    {
                        rewardsList.RemoveAt(i);
                    }

                    break;
                }
                case StoryRewardType.Part:
                {
                    bool isFull = true;
                    for (int index = 0; index < rewardBuildings.Count; index++)
                    {
                        Build b = Collection.GetObject<Build>(rewardBuildings[index]);
                        isFull &= b.Amount.IsFull();
                    }

                    if (isFull)
                    {
                        rewardsList.RemoveAt(i);
                    }

                    break;
                }
            }
        }

        // Weighted draw. With chances 50, 30 and 20 and a roll of 0.6, the ranges are [0,0.5] and
        // [0.5,0.8], so the second item wins. An empty list leaves the default of a resource at
        // 10.
        int totalChances = 0;
        rewardsList.ForEach(item => { totalChances += item.Chance; });

        float startRange = 0f;
        float endRange = 0f;
        float rnd = Random.value;

        StoryRewardItem reward = new StoryRewardItem
        {
            Type = StoryRewardType.Resource, Chance = 100, Amount = 10
        };

        foreach (StoryRewardItem item in rewardsList)
        {
            startRange = endRange;
            endRange = startRange + item.Chance / (float)totalChances;
            if (startRange <= rnd && rnd <= endRange)
            {
                reward = item;
                break;
            }
        }

        switch (reward.Type)
        {
            case StoryRewardType.Resource:
                // For resources, Amount is a percent of the random resource's maximum, scaled by
                // the shop weight. For example, max 200, Amount 10 and weight 1.5 give 30,
                // truncated by the int cast.
                Resource resource = BuffHelper.GetRandomResource();

                reward.Id = resource.Id;
                reward.Amount = (int)(resource.Amount.Max * reward.Amount / 100f *
                                      ShopManager.instance.GetResourceWeight(resource));
                break;
            case StoryRewardType.Essence: reward.Id = "resource_essence"; break;
            case StoryRewardType.Gem:     reward.Id = "resource_gem";     break;

            case StoryRewardType.NormalSock: reward.Id = "part_normal_sock"; break;
            case StoryRewardType.GoldenSock: reward.Id = "part_golden_sock"; break;
            case StoryRewardType.Part:
                // Only parts whose paired building is not full are offered. If none are,
                // Random.Range(0, 0) returns 0, indexing the empty list throws, and the catch
                // picks from all parts.
                try
                {
                    List<string> availableRewards = new List<string>();
                    for (int index = 0; index < rewardBuildings.Count; index++)
                    {
                        Build b = Collection.GetObject<Build>(rewardBuildings[index]);
                        if (!b.Amount.IsFull())
                        {
                            availableRewards.Add(rewardParts[index]);
                        }
                    }

                    reward.Id = availableRewards[Random.Range(0, availableRewards.Count)];
                }
                catch
                {
                    reward.Id = rewardParts[Random.Range(0, rewardParts.Count)];
                }

                break;

            case StoryRewardType.Pearl:  reward.Id  = "consumables_buffbeadorange"; break;
            case StoryRewardType.Potion: reward.Id = "consumables_potion_red"; break;
        }

        return reward;
    }

    /// <summary>
    /// Resource, essence and gem rewards add Amount to a Resource, while part and sock rewards add
    /// it to a Part, all as a gain through an ItemModifier. Pearls and potions are made by
    /// BuffHelper. Any other type grants nothing.
    /// </summary>
    private void GainReward(StoryRewardItem huntRewardItem)
    {
        ItemModifier rewardModifier = null;
        Item rewardItem = null;
        switch (huntRewardItem.Type)
        {
            case StoryRewardType.Resource:
                rewardModifier = new ItemModifier();
                rewardItem = Collection.GetObject<Resource>(huntRewardItem.Id);
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
            case StoryRewardType.Essence:
                rewardItem = Collection.GetObject<Resource>(huntRewardItem.Id);
                rewardModifier = new ItemModifier();
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
            case StoryRewardType.Gem:
                rewardItem = Collection.GetObject<Resource>(huntRewardItem.Id);
                rewardModifier = new ItemModifier();
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
            case StoryRewardType.Part:
                rewardItem = Collection.GetObject<Part>(huntRewardItem.Id);
                rewardModifier = new ItemModifier();
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
            case StoryRewardType.Pearl:
                BuffHelper.GeneratePearls(huntRewardItem.Amount);
                break;
            case StoryRewardType.Potion:
                BuffHelper.GeneratePotions(huntRewardItem.Amount);
                break;

            // Add Sock decoration!
            case StoryRewardType.NormalSock:
                rewardItem = Collection.GetObject<Part>("part_normal_sock");
                rewardModifier = new ItemModifier();
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
            case StoryRewardType.GoldenSock:
                rewardItem = Collection.GetObject<Part>("part_golden_sock");
                rewardModifier = new ItemModifier();
                rewardModifier.Item = rewardItem;
                rewardModifier.Current = huntRewardItem.Amount;
                rewardModifier.Item.Change(rewardModifier.Add(), ResourceChangeType.Gain, "Hunt", "Hunt Reward");
                break;
        }
    }

    /// <summary>
    /// Creates the hunt explore as a gift explore whose amount, lock and duration share one
    /// Discover's objects, with the enemy's description. It is placed in a random free slot around
    /// a random unlocked, non-generated explore. Explores are tried in random order without repeats
    /// until one has a free slot. If none has, it returns before the explore is added or given a
    /// story.
    /// </summary>
    private void Spawn()
    {
        if (_data == null)
        {
            return;
        }

        Guid uuid = Guid.NewGuid();

        _huntExplore = new HuntExplore();
        _huntExplore.Id = $"hunt_{uuid}";
        _huntExplore.Group = "explore";
        _huntExplore.Generated = "hunt";

        _huntExplore.Type = ExploreType.Gift;
        _huntExplore.Discover = new Discover();
        _huntExplore.Discover.Amount = new Amount();
        _huntExplore.Discover.Amount.Max = 15;
        _huntExplore.Discover.Lock = new Lock();
        _huntExplore.Search = null;
        _huntExplore.Discover.Duration = new Duration();
        _huntExplore.Discover.Duration.Seconds = 1;

        _huntExplore.Duration = _huntExplore.Discover.Duration;
        _huntExplore.Amount = _huntExplore.Discover.Amount;
        _huntExplore.Lock = _huntExplore.Discover.Lock;

        _huntExplore.DescriptionInfo = new DescriptionInfo();

        Person enemyPerson = Collection.GetObject<Person>(_data.Enemy.Id);
        _huntExplore.DescriptionInfo = enemyPerson.DescriptionInfo;

        LocationExtension.Unlock(_huntExplore);
        // Stop consuming power
        _huntExplore.Duration = new Duration();
        _huntExplore.IsNew = true;

        List<Explore> availableForHuntExplores =
            Collection.GetGroup<Explore>("explore", true).FindAll(m => m.Generated == null && !m.IsLocked());
        List<Slot> targetSlots = new List<Slot>();
        while (targetSlots.Count < 1 && availableForHuntExplores.Count > 0)
        {
            int index = Random.Range(0, availableForHuntExplores.Count);
            Explore targetExplore = availableForHuntExplores[index];
            availableForHuntExplores.RemoveAt(index);
            Slot targetExploreSlot = targetExplore.GetSlotByOwnerId();
            targetSlots = Collection.CookBook.Map.GetFreeSlotsAroundTarget(targetExploreSlot);
        }

        if (targetSlots.Count < 1)
        {
            return;
        }

        int indx = Random.Range(0, targetSlots.Count);
        Slot slotObject = targetSlots[indx];
        slotObject.SetOwner(_huntExplore);
        _huntExplore.SlotId = slotObject.SlotId;

        // The story is attached to the new explore without people.
        CreateStory(_data.Level, _data.Tier, _data.Enemy.Id, _huntExplore);

        Save(_data);
        Collection.AddObject(_huntExplore);
        Game.ExploreView.Refresh();
        onDataChange.Invoke(_data);
        onStateChange.Invoke(_state);
    }

    /// <summary>
    /// Locks the explore, removes its stories and the explore itself from the collection, and
    /// clears the field so Process will spawn a new one.
    /// </summary>
    private void Despawn()
    {
        if (_huntExplore != null)
        {
            LocationExtension.Lock(_huntExplore);

            if (_huntExplore.Stories != null && _huntExplore.Stories.Count > 0)
            {
                foreach (Story huntExploreStory in _huntExplore.Stories)
                {
                    Collection.RemoveStory(huntExploreStory.Id);
                }
            }

            Collection.RemoveObject(_huntExplore);
            Game.ExploreView.Refresh();
            _huntExplore = null;
        }
    }

    public void Save()
    {
        Save(_data);
    }

    /// <summary>
    /// DateTimes are stored as strings because JsonUtility does not serialize DateTime. If
    /// conversion or serialization fails, nothing is written and onDataSave is not raised.
    /// </summary>
    private void Save(HuntData data)
    {
        if (data == null)
        {
            return;
        }

        string content = null;
        try
        {
            data._huntStart = Hourglass.DateTimeToString(data.HuntStart);
            data._huntEnd = Hourglass.DateTimeToString(data.HuntEnd);
            data._huntCurrent = Hourglass.DateTimeToString(data.HuntCurrent);
            content = JsonUtility.ToJson(data);
        }
        catch (Exception e)
        {
            content = null;
        }

        if (string.IsNullOrEmpty(content))
        {
            return;
        }

        Collection.TrySetString(HUNT_SAVE_KEY, content);
        onDataSave.Invoke(data);
    }

    /// <summary>
    /// Reads saved data, or builds fresh data with a level from the population's fight power, tier
    /// 1, padded kill counts, a random enemy and a window starting now. Either result goes through
    /// onDataLoad.
    /// </summary>
    private void Load()
    {
        string content = null;
        HuntData data = null;
        if (Collection.TryGetString(HUNT_SAVE_KEY, out content))
        {
            content = (string)content.Clone();
            try
            {
                data = JsonUtility.FromJson<HuntData>(content);
                data.HuntStart = Hourglass.DateTimeFromString(data._huntStart);
                data.HuntEnd = Hourglass.DateTimeFromString(data._huntEnd);
                data.HuntCurrent = Hourglass.DateTimeFromString(data._huntCurrent);
            }
            catch (Exception e)
            {
                data = null;
            }
        }

        if (data == null)
        {
            data = new HuntData();
            data.Level = 1;
            data.Level = CalculateLevelFromVanilla();
            data.Tier = 1;

            if (_settings != null)
            {
                while (data.KillCount.Count < _settings.AllEnemies.Count)
                {
                    data.KillCount.Add(0);
                }
            }

            data.Enemy = _settings.RandomEnemy(data.Level);
            MarkTime(data, true);
        }

        onDataLoad.Invoke(data);
    }

    /// <summary>
    /// Fight skill average times the vanilla people count; below 200 gives level 1, otherwise
    /// round(0.03 × sum), clamped to 1..60. For example, average 50 with 8 people gives 400 and
    /// level 12; sums of 2000 or more reach 60.
    /// </summary>
    private int CalculateLevelFromVanilla()
    {
        float powerSum = Collection.PeopleHelper.SkillAvgCurrent(SkillType.FIGHT) * Collection.PeopleHelper.VanillaPeopleCount();
        if (powerSum < 200)
        {
            return 1;
        }

        int newLevel = Mathf.RoundToInt(0.03f * powerSum);
        newLevel = Mathf.Clamp(newLevel, 1, 60);

        return newLevel;
    }

    /// <summary>
    /// With skipWait the window runs from now for HuntDuration; otherwise it starts after the
    /// cooldown. Cooldown 1h and duration 2h at 10:00 give 11:00 to 13:00.
    /// </summary>
    private void MarkTime(HuntData data, bool skipWait = false)
    {
        if (skipWait)
        {
            data.HuntStart = Hourglass.ProjectedNow;
            data.HuntEnd = Hourglass.ProjectedNow.Add(_settings.HuntDuration);
        }
        else
        {
            data.HuntStart = Hourglass.ProjectedNow.Add(_settings.HuntCooldown);
            data.HuntEnd = Hourglass.ProjectedNow.Add(_settings.HuntDuration).Add(_settings.HuntCooldown);
        }
    }

    /// <summary>
    /// Starts the next window when the cooldown after the old end runs out. End 12:00, cooldown 1h
    /// and now 12:20 give remaining 40m, so start is 13:00 and end is 13:00 plus the duration.
    /// </summary>
    private void MarkTimeDuring(HuntData data)
    {
        TimeSpan remaining = data.HuntEnd.Add(_settings.HuntCooldown) - Hourglass.ProjectedNow;
        data.HuntStart = Hourglass.ProjectedNow.Add(remaining);
        data.HuntEnd = Hourglass.ProjectedNow.Add(_settings.HuntDuration).Add(remaining);
    }

    #endregion

    #region Data

    private void OnDataLoad(HuntData data)
    {
        _data = data;
        Process();
    }

    private void OnDataSave(HuntData data)
    {
    }

    /// <summary>
    /// Adopts the first HuntExplore in the explore group, such as one restored from a save, and
    /// spawns a new one only when none exists.
    /// </summary>
    private void Process()
    {
        List<HuntExplore> huntExplores = Collection.GetGroup<HuntExplore>("explore", true);
        if (huntExplores != null && huntExplores.Count > 0)
        {
            _huntExplore = huntExplores[0];
        }
        else
        {
            Spawn();
        }

        Game.ExploreView.Refresh();
        onDataChange.Invoke(_data);
    }

    /// <summary>
    /// Number of enemies killed at least once, not the total kill count.
    /// </summary>
    public static int UniqueKills
    {
        get
        {
            if (instance._data == null)
            {
                return 0;
            }

            int uniqueKills = 0;
            instance._data.KillCount.ForEach(kill => { uniqueKills += kill > 0 ? 1 : 0; });

            return uniqueKills;
        }
    }

    /// <summary>
    /// The tier rises by one. Going past 3 clamps it to 3, marks the hunt complete, pads KillCount
    /// to at least one more than the enemy count, and records a kill for the current enemy.
    /// </summary>
    private void Next()
    {
        _data.Tier++;
        if (_data.Tier < 1)
        {
            _data.Tier = 1;
        }

        if (_data.Tier > 3)
        {
            _data.IsComplete = true;
            _data.Tier = 3;

            while (_data.KillCount.Count - 1 < _settings.AllEnemies.Count)
            {
                _data.KillCount.Add(0);
            }

            _data.KillCount[_data.Enemy.Uid]++;
        }
    }

    /// <summary>
    /// Clears completion, resets to tier 1 and picks an enemy for the new level.
    /// </summary>
    private void LevelUp(int amount = 1)
    {
        _data.IsComplete = false;
        _data.Level += amount;
        _data.Tier = 1;
        _data.Enemy = _settings.RandomEnemy(_data.Level);
    }

    /// <summary>
    /// Level 2 minus 2 gives 0, clamped to 1. With amount 0 the tier is still reset and a new enemy
    /// picked.
    /// </summary>
    private void LevelDown(int amount = 2)
    {
        _data.IsComplete = false;
        _data.Level -= amount;
        if (_data.Level < 1)
        {
            _data.Level = 1;
        }

        _data.Tier = 1;
        _data.Enemy = _settings.RandomEnemy(_data.Level);
    }

    #endregion
}
