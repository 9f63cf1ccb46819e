/*
 * Shows one pooled CollectableView per enemy in the hunt settings, each filled with that enemy's
 * kill count. The title gains the summed kill total once it is above zero. Init subscribes to hunt
 * state changes and applies the current state at once. Clear despawns every view back to the
 * "views" pool and unsubscribes, so the two calls are meant to be paired.
 */
using System.Collections.Generic;
using TMPro;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.EventSystems;

using PathologicalGames;

public class CollectionView : BuildView
{
	[SerializeField] public RectTransform container;
    [SerializeField] TextMeshProUGUI collectionTitle;

	List<CollectableView> collectables = new List<CollectableView>();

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
		if(model == null)
		{
			return;
		}
	}

    protected override void Awake()
    {
    }


    public override void Init()
    {
        HuntManager.onStateChange.AddListener(OnStateChange);
        OnStateChange(HuntManager.GetState());
        collectionTitle.text = Localization.Get(11616);
    }

    public override void Clear()
	{
		foreach(CollectableView c in collectables)
		{
			PoolManager.Pools["views"].Despawn(c.transform);
		}

		collectables.Clear();
        HuntManager.onStateChange.RemoveListener(OnStateChange);
    }

	private void OnStateChange(HuntState state)
	{
		if(state.Settings == null){return;}
		if(state.Data == null){return;}

		int count = state.Settings.AllEnemies.Count;
		// Views are spawned until there is one per enemy. The list is never shrunk here, and views
		// beyond the enemy count are left untouched.
		while(collectables.Count < count)
		{
			CollectableView c = PoolManager.Pools["views"].Spawn("CollectableView", container.transform).GetComponent<CollectableView>();
			collectables.Add(c);
		}

        int totalKilled = 0;

		// Views and enemies are paired by index, so view i always shows enemy i.
		for(int i = 0; i < state.Settings.AllEnemies.Count; ++i)
		{
			CollectableView c = collectables[i];
			EnemySpawn e = state.Settings.AllEnemies[i];
			int killed = state.Data.KillCount[e.Uid];
			totalKilled += killed;
			c.SetContent(e, killed);
		}
        // With zero kills in total, the title keeps the plain text set in Init.
        if (totalKilled > 0)
        {
            collectionTitle.text = string.Format("{0}: {1}", Localization.Get(11616), DisplayUtil.ToString(totalKilled, 0, showSign:false));
        }
	}
}
