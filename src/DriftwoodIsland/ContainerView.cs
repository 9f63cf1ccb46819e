/*
 * Holds a view's model. OnModelChange runs only when a different reference is assigned, but
 * assigning any non-null model, even the current one, triggers Refresh.
 */
using UnityEngine;
using DriftwoodIsland;
using PathologicalGames;

namespace DriftwoodIsland
{
public class ContainerView<T> : BasicView where T : class
{
	protected T model;

	public virtual T Model
	{
		get
		{
			return this.model;
		}
		set
		{
			if(value!=this.model)
			{
				this.model = value;
				this.OnModelChange();
			}
			
			if(this.model!=null)
			{
				this.Refresh();
			}
		}
	}

	public virtual void OnModelChange()
	{
		
	}
}

}
