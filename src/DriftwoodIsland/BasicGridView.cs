/*
 * Keeps a list of pooled child views of type T in step with totalItems, and can adjust the grid's
 * horizontal spacing so the cells fit the container width. Refresh spawns or despawns at the end
 * of the list through the "views" pool. Clear releases every item and resets the count to zero.
 */
using System;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class BasicGridView<T> : BasicView where T : BasicView
    {
	    [SerializeField] 
	    protected string prefab;
	    [SerializeField] 
	    protected GridLayoutGroup gridLayout;
	    [SerializeField] 
	    protected RectTransform rectTransform;
	    protected int totalItems;
	    [SerializeField] 
	    protected bool calculateSpacing;
	    
	    protected List<T> items = new List<T>();
	    
	    [SerializeField] protected int maxSpacing = 3;
	    [SerializeField] protected int minSpacing = -200;
	    public override void Refresh()
	    {
		    base.Refresh();

		    if (totalItems < items.Count)
		    {
			    // Trims from the end, so the remaining items keep their order. These despawns do
			    // not call item.Clear; only Clear does that.
			    for (int i = items.Count - totalItems; i > 0 ; i--)
			    {
				    
				    T item = items[items.Count - 1];
				    items.RemoveAt(items.Count - 1);
				    
				    PoolManager.Pools["views"].Despawn(item.transform);
			    }
			    
		    }
		    else
		    {
			    if (totalItems > items.Count)
			    {
				    for (int i = totalItems - items.Count; i > 0; i--)
				    {
					    T item = PoolManager.Pools["views"].Spawn(prefab, rectTransform).GetComponent<T>();
					    item.transform.localScale = Vector3.one;
					    item.Init();
					    items.Add(item);
				    }
			    }
		    }

		    if (calculateSpacing)
		    {
			    // This is the gap that makes the cells fill the width exactly. A width of 300 with
			    // 4 cells of 60 gives (300 - 240) / 3 = 20. A width of 200 gives -13.3, so the
			    // cells overlap.
			    float space = (rectTransform.sizeDelta.x - (totalItems * gridLayout.cellSize.x)) / (totalItems - 1);


			    // Clamps to minSpacing..maxSpacing and floors: 20 becomes 3 with the default
			    // maximum, and -13.3 becomes -14. The vertical spacing is left unchanged.
			    gridLayout.spacing = new Vector2(Mathf.Floor(Mathf.Min(maxSpacing, Mathf.Max(space, minSpacing))),
				    gridLayout.spacing.y);
		    }
	    }

	    public override void Init()
	    {
		    base.Init();
	    }

		public override void Clear()
		{
			base.Clear();
			
			// Walks backwards, so RemoveAt never shifts an index that is still to be visited.
			for (int i = items.Count -1; i >=0 ; i--)
			{
				T item = items[i];
				item.Clear();
				PoolManager.Pools["views"].Despawn(item.transform);
				items.RemoveAt(i);
			}

			totalItems = 0;
		}
	}
}
