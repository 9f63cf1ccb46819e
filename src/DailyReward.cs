/*
 * Tracks a streak of reward collections keyed by integer ids, picks the reward for each collection
 * and hands it out in two steps. Load must run first, because State and Collect read the stored
 * content, info and data directly. Collect records the data's timestamp in the info, chooses a
 * pending reward and saves. DelayedCollect later applies that reward to its item and raises
 * OnComplete. Only the info is saved, as JSON under DAILY_REWARD_KEY.
 */
using System;
using System.Linq;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

[Serializable]
public class DailyReward
{
	public const string DAILY_REWARD_KEY = "dailyReward";

	private DailyRewardContent _content;
	private DailyRewardInfo _info;
	private DailyRewardData _data;
	/// <summary>
	/// Pending reward, set by Collect and applied and cleared by DelayedCollect; while it is set,
	/// Collect returns it again instead of choosing a new one.
	/// </summary>
	private ItemModifier _reward;
	public Action OnComplete;

	private bool _isActive = true;

	public void Load(DailyRewardContent CONTENT, DailyRewardInfo INFO, DailyRewardData DATA)
	{
		_content = CONTENT;
		_info = INFO;
		_data = DATA;

		if (CanCollect(DATA.timestamp) == false)
			return;
	}

	public DailyRewardState State
	{
		get
		{
			var state = new DailyRewardState();
			state.isReset = CanReset(_data.timestamp);
			state.currentReward = CurrentReward(_data.timestamp);
			state.nextReward = NextReward(_data.timestamp);
			state.start = Hourglass.ConvertFromUnixTimestamp(Math.Floor(_data.start));
			state.end = state.start.AddDays(1);
			state.isCollected = CanCollect(_data.timestamp) == false;
			state.isActive = _isActive && _data != null && _content != null && _info != null;
			// Streak length is zero once a gap breaks the streak; otherwise it is the total
			// collection count, which trimming Collected never lowers.
			state.days = state.isReset ? 0 : _info.Count;
			return state;
		}
	}

	public void Save()
	{
		string infoJson = JsonUtility.ToJson(_info);
		Collection.TrySetString(DAILY_REWARD_KEY, infoJson);
		Game.Instance.ScheduleAutoSave();
	}

	public void DelayedCollect()
	{
		if (_data == null)
			return;

		if(_reward != null)
		{
			_reward.Item.Change(_reward.Add(), ResourceChangeType.Gain, "DailyReward", "DailyReward");
			_reward = null;
		}

		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public ItemModifier Collect()
	{
		if (CanCollect(_data.timestamp) == false)
		{
			Debug.Log("can't collect");
			return null;
		}

		if (CanReset(_data.timestamp))
		{
			Debug.Log("pls reset");
			_info.Collected.Clear();
			_info.Count = 0;
		}

		_info.Collected.Add(_data.timestamp);
		_info.Count++;
		// Keeps only the newest entries, at most one per reward slot, so the slot index stays in
		// range while Count keeps growing.
		while (_info.Collected.Count > _content.Count)
		{
			_info.Collected.RemoveAt(0);
		}

		LiveEventBase liveEvent = null;
		if(LiveEventDispatcher.instance != null)
		{
			liveEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
		}

		if(_reward == null && liveEvent != null && liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded)
		{
			XmasRewards xmasRewards = LiveEventDispatcher.instance.GetXmasRewards();
			if(xmasRewards != null)
			{
				StoryRewardItem storyReward = xmasRewards.GetDailyReward(_info.Count);
				_reward = new ItemModifier()
				{
					Item = Collection.GetObject<DriftwoodIsland.Data.Part>("part_golden_sock"),
					Current = (float)storyReward.Amount
				};
			}
		}

		if(_reward == null)
		{
			// Offset -1 points at the entry just added: on a first collection Collected.Count is
			// 1, so the index is 0. CanReset is false here because the last entry now equals the
			// id.
			_reward = _content.GainReward(Reward(_data.timestamp, -1));
		}

		Save();

		return _reward;
	}

	private DailyRewardType Reward(int id, int offset)
	{
		bool reseted = CanReset(id);

		int count = reseted ? 0 : _info.Collected.Count;

		count += offset;
		count = Mathf.Min(count, _content.Count - 1);

		return _content.GetReward(count);
	}

	private DailyRewardType CurrentReward(int id)
	{
		return Reward(id, 0);
	}

	private DailyRewardType NextReward(int id)
	{
		return Reward(id, 1);
	}

	private bool CanReset(int id)
	{
		int count = _info.Collected.Count;
		// The streak breaks when the id skips past the last collected one: with a last entry of
		// 10, id 11 keeps the streak and id 12 resets it.
		if (count > 0 && id - _info.Collected[count - 1] > 1)
			return true;
		return false;
	}

	private bool CanCollect(int id)
	{
		int max = MaxId();
		// Refuses ids older than the newest collected one, and ids already present: with [5,6],
		// ids 4 and 6 fail and 7 passes.
		if (max > id)
			return false;
		return _info.Collected.Contains(id) == false;
	}

	private int MaxId()
	{
		if (_info.Collected.Count == 0)
			return 0;

		if (_info.Collected.Count == 1)
			return _info.Collected[0];

		return _info.Collected.Aggregate((i1, i2) => i1 > i2 ? i1 : i2);
	}

	// For testing
	private int FakeId(int offset = 1)
	{
		int max = MaxId();
		return max + offset;
	}
}
