/*
 * Test buttons that unlock resources, set their stock and then refresh the resource view.
 */
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using Data = DriftwoodIsland.Data;

public class ResourceTester : MonoBehaviour
{
    public void Fill(string resourceId)
    {
        Data.Resource tool = Data.Collection.GetObject<Data.Resource>(resourceId);

        if (tool != null)
        {
            tool.Unlock();
            // Fills to Max but no higher than 100000; an unknown id changes nothing, though the
            // view is still refreshed.
            tool.Amount.RawCurrent = Mathf.Min(tool.Amount.Max, 100000);
        }

        Game.ResourcesView.Refresh();
    }

    public void EmptyAll()
    {
        var res = Data.Collection.GetGroup<Data.Resource>("resource");

        foreach  (var item in res)
        {
            item.Unlock();
            item.Amount.RawCurrent = 0;
        }

        Game.ResourcesView.Refresh();
    }

    public void FillAll()
    {
        var res = Data.Collection.GetGroup<Data.Resource>("resource");

        foreach (var item in res)
        {
            item.Unlock();
            item.Amount.RawCurrent = Mathf.Min(item.Amount.Max, 100000);
        }

        Game.ResourcesView.Refresh();
    }
}
