/*
 * Serializable daily reward record holding a timestamp and a start value.
 */
using System;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

[System.Serializable]
public class DailyRewardData
{
	public int timestamp;
	public double start;
}
