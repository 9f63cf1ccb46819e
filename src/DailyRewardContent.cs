/*
 * Maps a reward slot to a reward type through the digits of Order, and maps a type to a random
 * item from the matching entry in Rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

[Serializable]
public class DailyRewardContent
{
	public string Order = "0011111122";
	public List<DailyRewardSet> Rewards = new List<DailyRewardSet>();

	/// <summary>
	/// Length of Order, cached on the first read of Count; later edits to Order are not picked up.
	/// </summary>
	private int _count = -1;

	public int Count
	{
		get
		{
			if (_count < 0)
			{
				_count = Order.Count();
			}

			return _count;
		}
	}

	public DailyRewardType GetReward(int rewardIndex)
	{
		rewardIndex = Mathf.Min(rewardIndex, Count - 1);

		int reward = 0;
		// A non-digit character falls back to type 0; with the default Order, index 8 reads '2'.
		if (int.TryParse(Order[rewardIndex].ToString(), out reward) == false)
		{
			reward = 0;
		}
		return (DailyRewardType)reward;
	}

	public ItemModifier GainReward(DailyRewardType type)
	{
		if (Rewards != null && Rewards.Count > 0)
		{
			DailyRewardSet rewardSet = Rewards[(int)type];
			return rewardSet.Random();
		}
		return null;
	}
}
