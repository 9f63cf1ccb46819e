using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// A list of stat views spawned into a container from the "stats" pool, each from the prefab
	/// named as its view type, kept in the order they were added.
	/// </summary>
	public class Stats
	{
		private const string POOL = "stats";

		private readonly RectTransform container;
		private readonly List<StatView> views = new List<StatView>();

		public Stats(RectTransform container)
		{
			this.container = container;
		}

		public int Count
		{
			get { return this.views.Count; }
		}

		public T Add<T>() where T : StatView
		{
			Transform instance = PoolManager.Pools[POOL].Spawn(typeof(T).Name, this.container);
			T view = instance.GetComponent<T>();
			instance.SetAsLastSibling();
			this.views.Add(view);
			return view;
		}

		public T Get<T>() where T : StatView
		{
			for (int i = 0; i < this.views.Count; i++)
			{
				T view = this.views[i] as T;
				if (view != null)
				{
					return view;
				}
			}
			return null;
		}

		public T Get<T>(int index) where T : StatView
		{
			if (index < 0 || index >= this.views.Count)
			{
				return null;
			}
			return this.views[index] as T;
		}

		public void Remove(StatView view)
		{
			if (view == null || !this.views.Remove(view))
			{
				return;
			}
			view.Clear();
			PoolManager.Pools[POOL].Despawn(view.transform);
		}

		public void Remove(int index)
		{
			if (index < 0 || index >= this.views.Count)
			{
				return;
			}
			this.Remove(this.views[index]);
		}

		public void Clear()
		{
			for (int i = this.views.Count - 1; i >= 0; i--)
			{
				this.Remove(this.views[i]);
			}
		}
	}
}
