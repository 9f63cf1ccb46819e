/*
 * Tracks a captain story chain at one location. CaptainPartData keeps the current and previous
 * story ids, and TriggerStory spawns the story named after the current id. End choices carrying a
 * "pirates" meta move the chain to the id in its "value" entry and report completion. Load or
 * Create must run before Handle or a trigger, since those read _data.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CaptainPartData {
    public string previousStory;
    public string currentStory;
}

public class CaptainChallenge {
    public const string CAPTAIN_FAIL_STORY = "captain_failed_return";
    public const string INTRO_CAPTAIN_STORY = "captain_1_3";

    CaptainPartData _data;
    Location origin;
    ChallengeType challengeType = ChallengeType.CAPTAIN;
    public PirateEvent onComplete = new PirateEvent();

    public CaptainChallenge(Location origin) {
        this.origin = origin;
        StoryManager.onChoice.AddListener(OnStoryChoice);
    }

    /// <summary>
    /// Starts a fresh chain at the intro story.
    /// </summary>
    public void Create(bool force = false) {
            CaptainPartData data = new CaptainPartData();
            data.currentStory = INTRO_CAPTAIN_STORY;             

        Load(data);
    }


    public void Load(CaptainPartData data) {
        // Missing or empty saved data falls back to a fresh chain at the intro story.
        if(data == null || String.IsNullOrEmpty(data.currentStory)) {
            Create(true);
            return;
        }

        _data = data;
       
    }

    public CaptainPartData Save() {
        // Guarantees a non-null result by creating a fresh chain if nothing was loaded.
        if (_data == null) {
            Create(true);
        }

        return _data;
    }

    void OnStoryChoice(StoryChoice choice) {
        // Only choices that end a story are considered.
        if (!choice.HasFlag(ChoiceType.End)) {
            return;
        }

        Location l = null;
        if (choice.content == null) {
            return;
        }

        // The content is either the location itself or a dictionary whose "origin" entry is the
        // story that carries the location.
        l = choice.content as Location;

        if(l == null) {
            Dictionary<string,object> ckg = choice.content as Dictionary<string, object>;
            object o;
            ckg.TryGetValue("origin", out o);
            Story targetStory = o as Story;
            l = targetStory.Location;
        }

        if(l != origin) { return; }

        // Errors raised while reading the meta or handling it are swallowed.
        try {
            object meta = choice.GetMeta("pirates");
            if(meta != null) {
                Dictionary<string, object> ccc = meta as Dictionary<string, object>;
                Handle(ccc["value"] as string);
            }
            

        } catch { }
    }

    /// <summary>
    /// Shifts the current id into previousStory before storing the new one, then reports
    /// completion.
    /// </summary>
    public void Handle(string value) {
        _data.previousStory = _data.currentStory;
        _data.currentStory = value;

        onComplete.Invoke(challengeType, true);
    }

    public void TriggerFailStory(Location location, List<Person> people) {
        // Story ids are "story_pirate_" plus the chain id, e.g. "story_pirate_captain_1_3" for the
        // intro; this path also clears previousStory.
        StoryManager.CreateStory(String.Format("story_pirate_{0}", CAPTAIN_FAIL_STORY), location, null, 0f, true);
        _data.previousStory = null;
    }

    public void TriggerStory(Location location, List<Person> people) {
        StoryManager.CreateStory(String.Format("story_pirate_{0}", _data.currentStory), location, null, 0f, true);
    }

    public void Destroy() {
    }
}
