/*
 * Processes wants linked to a trigger id. Each want is checked against the origin, and every want
 * that passes uses up one unit of its amount. A want that runs out has its triggers removed, and
 * the passing wants go to Gain in ascending order of progress.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class WantManager : MonoBehaviour
{
	public static WantManager Instance;
	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		
	}

	/// <summary>
	/// Static, so it runs without an instance, and removes the triggers of every cookbook want that
	/// reports it can be removed.
	/// </summary>
	public static void CleanUpWants()
	{
		foreach (var i in Collection.CookBook.Wants)
		{
			if (i.Value.CanRemove())
			{
				Collection.RemoveTriggers(i.Key);
			}
		}
	}

	public void TriggerWants(string id, Base origin = null)
	{
		Base check_origin = origin;
		List<Want> w = Collection.GetWantsFromTrigger(id);
		List<TriggeredWant> triggered_wants = new List<TriggeredWant>();
		if (w != null)
		{
			for (var i = 0; i < w.Count; i++)
			{
				// get check info
				CheckInfo info = TriggerWant(w[i], origin);

				if (info.canTrigger)
				{
					var wantInfor = new TriggeredWant
					{
						want = w[i],
						checkInfo = info,
						origin = check_origin
					};
					triggered_wants.Add(wantInfor);
				}
			}
		}

		// 排序
		triggered_wants = triggered_wants.OrderBy(x => x.checkInfo.progress).ToList();

		foreach (var wantInfor in triggered_wants)
		{
			Gain.Parse(wantInfor);
		}
	}

	/// <summary>
	/// A want that has already run out returns canTrigger false with progress 1 and skips the
	/// check. A passing check lowers Amount by one. If the want then runs out, its triggers are
	/// removed, but only when the id lookup gives back this same want object.
	/// </summary>
	public CheckInfo TriggerWant(Want want, Base origin = null)
	{
		if (want.CanRemove())
		{
			return new CheckInfo(){ canTrigger=false, progress=1 };
		}

		CheckInfo info = Check.Parse(want.Content, origin);

		if (info.canTrigger)
		{
			Change change = new Change() { current = -1 };
			want.Amount.Change(change);
		}

		if (want.CanRemove())
		{
			int wantId = Collection.GetWantId(want);
			if (Collection.GetWant(wantId) == want)
				Collection.RemoveTriggers(wantId);
		}

		return info;
	}

	public void TriggerWants(Base obj, Base origin = null)
	{
		TriggerWants(obj.Id, origin);
	}
}
