/*
 * Runs the Christmas live event as a scriptable asset and keeps the shared XmasButton pointed at
 * it while it runs. The button is cleared on shutdown or completion. Reward tuning is parsed from
 * the xmasRewards global setting as JSON whenever a setting updates. The event can complete once
 * the final elf person is unsealed.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

[CreateAssetMenu(fileName = "XmasEvent", menuName = "VelmeRel/LiveEvent/Xmas", order = 1)]
public class XmasEvent : LiveEventBase
{
    Person completePerson;
    public int dailyCounter = 0;

    public string finalElf = "person_elf_10";

    /// <summary>
    /// Not serialized, so it starts from the XmasRewards defaults until a parsed setting replaces
    /// it.
    /// </summary>
    [NonSerialized]
    public XmasRewards rewards = new XmasRewards();
    
    
    public override void Init()
    {
        base.Init();
        XmasButton.instance.SetLiveEvent(this);
    }

    void SetXmasRewards()
    {
        try
        {
            // Parse errors are swallowed and a null result is ignored, so the previous rewards
            // stay in place.
            string text = GlobalSettings.GetString("xmasRewards");
            XmasRewards theRewards = JsonUtility.FromJson<XmasRewards>(text);
            if(theRewards != null)
                rewards = theRewards;
        }
        catch{}
    }
    
    public override List<Vector3> GetMapPoints()
    {
        // Points show once the event is teased, and stamps and fog once it has started. All of
        // them are hidden when the event is both ended and completed.
        if (IsTeased)
        {
            if(!IsEnded || !IsCompleted )
                return base.GetMapPoints();

        }
        return new List<Vector3>();        

    }
    
    public override List<Vector3> GetMapStamps()
    {
        if (IsStarted)
        {
            if (!IsEnded || !IsCompleted)
                return base.GetMapStamps();

        }
        return new List<Vector3>();        

    }
    
    public override List<Vector3> GetMapFOWs()
    {
        if (IsStarted)
        {
            if (!IsEnded || !IsCompleted)
                return base.GetMapFOWs();

        }
        return new List<Vector3>();        

    }

    public override void ActivateFirst()
    {
        base.ActivateFirst();
        
        {
            XmasButton.instance.SetLiveEvent(this);
        }
    }

    public override void ShutdownFirst()
    {
        base.ShutdownFirst();
        
        {
            XmasButton.instance.SetLiveEvent(null);
        }
    }

    protected override void CompleteFirst()
    {
        base.CompleteFirst();
        
        {
            XmasButton.instance.SetLiveEvent(null);
        }
    }

    public override void UpdateSetting(LiveEventSetting setting)
    {
        base.UpdateSetting(setting);
        
        SetXmasRewards();
    }

    protected override bool CanComplete()
    {
        // The final elf is looked up once and cached. The event can complete when that person is
        // no longer sealed.
        if (completePerson == null)
            completePerson = Collection.GetObject<Person>(finalElf);

        return !completePerson.IsSealed();
    }
}
