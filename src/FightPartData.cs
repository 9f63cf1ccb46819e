/*
 * Serializable state of a pirate fight: its tier, the pirate and pet ids and whether each side
 * won.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

using System;

using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class FightPartData  {
    public int tier;
    public bool pirateWin;
    public bool petWin;
    public string pirateId;
    public string petId;
}
