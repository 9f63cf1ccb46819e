using UnityEngine;
using UnityEngine.Events;


///<summary>
///Achievement update event, raised with the completed and claimed flags.
///</summary>
public class AchievementEvent : UnityEvent<bool, bool> { }

///<summary>
///Datapackage for one achievement.
///</summary>
public class Achievement
{
	///<summary>
	///Unique identifier, corresponds to one developer facing achievement.
	///</summary>
	public string id;

	///<summary>
	///Identifier used to trigger achievement progression, can be reused across achievements.
	///</summary>
	public EventTrigger eventType;

	///<summary>
	///Used to partition trigger events, optional.
	///</summary>
	public string eventTargetFilter;

	///<summary>
	///Achievement progression counter, always starts at 0.
	///</summary>
	public float counter;

	///<summary>
	///Secret achievements are enabled by completing a pervious achievement.
	///</summary>
	public Achievement displayCondition;

	///<summary>
	///Chain achievements have hidden intermediary progressions that are revealed after you complete the final previous achievement.
	///</summary>
	public bool hideCompleted;

	///<summary>
	///Translation id of the title, shared across a chain of achievements.
	///</summary>
	public int titleTranslationId;

	///<summary>
	///Translation id of the description, shared across a chain of achievements.
	///</summary>
	public int descriptionTranslationId;
    
	///<summary>
	///Translation id of the text shown when the achievement is finished.
	///</summary>
	public int finishtranslationId;

    ///<summary>
   ///Harcoded amount of achievements available under this umbrella.
   ///</summary>
	public int stars;

	///<summary>
	///Harcoded amount of achievements cleared under this umbrella.
	///</summary>
	public int starsCompleted;

    ///<summary>
    ///Reward amount.
    ///</summary>
	public int reward;

	///<summary>
	///Reward received flag.
	///</summary>
	public bool rewardClaimed;

	///<summary>
	///Visual updates.
	///</summary>
    public AchievementEvent OnUpdate = new AchievementEvent();

	///<summary>
	///Achievement goal.
	///</summary>
    public float counterTarget = 1;

	///<summary>
	///Constructor.
	///</summary>
	public Achievement(string ID, EventTrigger EVENT, string EVENT_FILTER, int TARGET, Achievement DISPLAY_CONDITION, bool HIDE_COMPLETED)
	{
		// Counter is not set here, so every achievement starts at 0 until SetData loads a saved
		// value.
		id = ID;
		eventType = EVENT;
		eventTargetFilter = EVENT_FILTER;
		counterTarget = TARGET;

		// chain achievements
		displayCondition = DISPLAY_CONDITION;

		// chain achievements
		hideCompleted = HIDE_COMPLETED;

		// inherit title and description from the previous achievement in the chain
		if (displayCondition != null)
		{
			// Titles and descriptions are copied once, at construction. Ids set later in an object
			// initializer replace the copied ones.
			titleTranslationId = displayCondition.titleTranslationId;
			descriptionTranslationId = displayCondition.descriptionTranslationId;
		}
	}

	#region getters
	///<summary>
	///True when the counter is not negative.
	///</summary>
	public bool IsUnlocked {  get { return counter >= 0; } }
	
	///<summary>
	///Achievement progress has reached counterTarget.
	///</summary>
	public bool IsCompleted { get { return counter >= counterTarget; } }

    ///<summary>
    ///Returns true is the user has already consumed reward.
    ///</summary>
    public bool IsClaimed { get { return rewardClaimed; } }

	///<summary>
	///0 (0% progress) to 1 (100% progress).
	///</summary>
	public float Progress { get { return Mathf.Clamp01(counter / counterTarget); } }
	#endregion

    public void ClaimReward()
    {
        // Claiming needs a completed counter. A second call returns here, so the event and the
        // submit run only once.
        if (rewardClaimed || counter < counterTarget)
            return;

        rewardClaimed = true;
        OnUpdate.Invoke(true,true);
        AchievementManager.instance.SubmitAchievements();
    }

    public bool IsVisible
    {
        get
        {
            // A completed, claimed link that has hideCompleted set drops out of view, so a chain
            // shows only its current step.
            if (counter >= counterTarget && hideCompleted && rewardClaimed)
                return false;

            if (displayCondition != null)
            {
                // A later link stays hidden until the previous one is both completed and claimed.
                if (!displayCondition.IsCompleted || !displayCondition.IsClaimed)
                    return false;
            }

            return true;
        }
    }


    /// <summary>
    /// Returns true only on the call that completes the achievement. Once the target is reached,
    /// every later call exits early.
    /// </summary>
    public bool TriggerEvent(EventTrigger EVENT, string TARGET_ID, float AMOUNT, bool increment = true)
	{
		//fast exit conditions
	    if (counter >= counterTarget)
			return false;
	    if (eventType != EVENT)
			return false;
	    // A null filter accepts any target. Otherwise the target must equal the filter exactly.
	    if (eventTargetFilter != null && TARGET_ID != eventTargetFilter)
			return false;

		// With increment, AMOUNT is added: 480 + 30 = 510. Without it, AMOUNT is an absolute value
		// that can only raise the counter: a counter of 40 with AMOUNT 25 stays 40. In both modes
		// Max keeps a negative AMOUNT from lowering the counter.
		counter = System.Math.Max(counter, (increment ? counter : 0) + AMOUNT);

		if (counter >= counterTarget)
		{
			// A zero reward counts as claimed on completion, so the next link in the chain becomes
			// visible without a claim.
			if (reward == 0)
				rewardClaimed = true;

           OnUpdate.Invoke(true, rewardClaimed);
			return true;
		}

		OnUpdate.Invoke(false,false);
		return false;
	}

    public void SetData(DriftwoodIsland.Data.AchievementInfo DATA)
    {
        // Loaded values replace the state as they are. The event always reports (false, false),
        // even for a completed or claimed counter.
        counter = DATA.Counter;
        rewardClaimed = DATA.RewardClaimed;
        OnUpdate.Invoke(false, false);
    }

    /// <summary>
    /// Only id, counter and claimed flag are stored. Everything else is rebuilt from the
    /// definitions in InitInternal.
    /// </summary>
    public DriftwoodIsland.Data.AchievementInfo GetData()
    {
        var data = new DriftwoodIsland.Data.AchievementInfo();
        data.Id = id;
        data.Counter = counter;
        data.RewardClaimed = rewardClaimed;

        return data;
    }
}
