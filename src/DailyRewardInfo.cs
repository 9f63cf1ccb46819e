/*
 * Saved streak record: the total number of collections and the recently collected ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DailyRewardInfo
{
	public int Count;
	public List<int> Collected = new List<int>();
}
