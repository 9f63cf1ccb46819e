/*
 * Keeps a row of pooled flag slots in step with pirate state. Each state change spawns slots from
 * the "views" pool under container until there is one per configured flag, then gives each slot
 * its flag id and whether its saved count is above zero. Clear despawns every slot and empties the
 * list, so the next state change spawns a full row again. Init must run first for state changes to
 * arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using TMPro;
using PathologicalGames;

public class PirateCollectionView : BuildView
{
    [SerializeField] public RectTransform container;
    [SerializeField] TextMeshProUGUI flagCollectionTitle;

    private List<PirateCollectableView> collectables = new List<PirateCollectableView>();

    public override void OnPointerClick(PointerEventData eventData)
    {
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
    }

    public override void Refresh()
    {
    }

    public override void OnModelChange()
    {
        if (model == null) { return; }
    }

    public override void Init()
    {
        PirateManager.onStateChange.AddListener(OnStateChange);
    }

    public override void Clear()
    {
        foreach (PirateCollectableView item in collectables)
        {
            PoolManager.Pools["views"].Despawn(item.transform);
        }
        collectables.Clear();
    }

    public void OnStateChange(PirateState state)
    {
        if (state.Data == null) { return; }
        if (state.Settings == null) { return; }

        // Grows only; slots leave this list solely through Clear.
        while (collectables.Count < state.Settings.Rewards.Flags.Count)
        {
            int index = collectables.Count;
            var pirateCollectableView = PoolManager.Pools["views"].Spawn("PirateCollectableView", container.transform);
            var collectableview = pirateCollectableView.GetComponent<PirateCollectableView>();
            collectables.Add(collectableview);
        }

        // Bounded by both lists, so slots beyond the saved flag data keep their previous content.
        for (int i = 0, max = Mathf.Min(collectables.Count, state.Data.flags.Count); i < max; i++)
        {
            PirateCollectableView item = collectables[i];
            bool hasFlag = state.Data.flags[i] > 0;
            string imgName = state.Settings.Rewards.Flags[i];

            item.SetContent(imgName, hasFlag);
        }
    }
}
