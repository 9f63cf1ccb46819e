/*
 * Keeps the build location models and decides whether a person may be assigned to a build. It also
 * advances build work and completes it. Load copies the "build" group from the game data and
 * records the highest tier level seen for each tier id. GetMaxLevel reads that table. CanAssign
 * runs a fixed chain of refusals, most of which bounce the drag handle back and show a bubble.
 * DuringWork adds each worker's build output, queues completion animations and events once the
 * amount is full, and removes finished forest and water builds. AfterWork then schedules an
 * autosave.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Game = DriftwoodIsland.Game;
using AnimationSequence = DriftwoodIsland.AnimationSequence;
using MissingView = DriftwoodIsland.MissingView;
using ToastView = DriftwoodIsland.ToastView;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using static DriftwoodIsland.Game;

using Work = DriftwoodIsland.Logic.Work;
using DG.Tweening;

public class BuildManager : LocationManager<Build>
{
	public enum BuildTab
	{
		Buildings,
		Tools,
		Hunt,
		Pirates,
	}

	/// <summary>
	/// Assigned in Awake, so it is null until this component has awakened.
	/// </summary>
	public static BuildManager	Instance;

	private List<Build>							models = new List<Build>();
	/// <summary>
	/// Build categories belonging to each tab, filled once in Awake.
	/// </summary>
	private Dictionary<BuildTab, List<BuildCategory>> tabOrder = new Dictionary<BuildTab, List<BuildCategory>>();

	/// <summary>
	/// Highest Tier.Level per tier id, filled by Load. Entries are never removed and a value only
	/// rises, since Load adds to the table without clearing it.
	/// </summary>
	private Dictionary<string, int> tierLevels = new Dictionary<string, int>();

	public List<Build> Models
	{
		get
		{
			// Every read reloads from game data and returns a copy, so a caller changing the
			// returned list leaves models untouched.
			Load();

			return models.ToList();
		}
	}

	/// <summary>
	/// Builds generated as "pearl" get a fixed cap of 100. Otherwise the cap is the tier's highest
	/// level from Load, or 1 when the tier id was never recorded. TryGetValue leaves 0 on a miss,
	/// which is why 1 is set again. The result depends on Load having run first.
	/// </summary>
	public int GetMaxLevel( Build build )
	{
		int maxlevel = 1;

		if( !string.IsNullOrEmpty( build.Generated ) && build.Generated == "pearl" )
        {
			maxlevel = 100;
			return maxlevel;
		}

		if ( !tierLevels.TryGetValue( build.Tier.Id, out maxlevel ) )
		{
			maxlevel = 1;
		}
		return maxlevel;
	}

	protected override void Awake()
	{
		base.Awake();

		Instance = this;

		tabOrder.Add(BuildTab.Buildings, new List<BuildCategory>() { BuildCategory.Shelter, BuildCategory.Food, BuildCategory.Resource, BuildCategory.Crafting });
		tabOrder.Add(BuildTab.Tools, new List<BuildCategory>() { BuildCategory.Forest, BuildCategory.Water, BuildCategory.Boat, BuildCategory.Tools, BuildCategory.Jewelry, BuildCategory.Beach });
		tabOrder.Add(BuildTab.Hunt, new List<BuildCategory>() { BuildCategory.HuntBoat, BuildCategory.Weapon, BuildCategory.HuntTools });
		tabOrder.Add(BuildTab.Pirates, new List<BuildCategory>() { BuildCategory.Pirate, BuildCategory.PirateWeapon, BuildCategory.PirateFood });
	}

	public void Load()
	{
		// Without loaded game data, the previous models and tier table are kept as they are.
		if (!Collection.IsGameDataLoaded)
			return;

		var builds = Collection.GetGroup<Build>("build", true);

		models = builds;

		foreach (Build m in models)
		{
			int level = 0;
			// Null builds and builds without a tier add nothing to the tier table.
			if (m == null || m.Tier == null)
				continue;
			// For example, three builds of one tier with levels 1, 3 and 2 leave 3 in the table.
			// The first adds 1, the second raises it to 3, and the third is lower and changes
			// nothing.
			if (!tierLevels.TryGetValue(m.Tier.Id, out level))
			{
				level = m.Tier.Level;
				tierLevels.Add(m.Tier.Id, level);
			}

			if (level < m.Tier.Level)
			{
				level = m.Tier.Level;
				tierLevels[m.Tier.Id] = level;
			}
		}
	}
	public override void Assign(DriftwoodIsland.Data.Build location, DriftwoodIsland.Data.Person person)
	{
		Work.Add(location, person);

		BuildView.Refresh();
		LaborView.Refresh();
	}

	public override bool CanAssign(DriftwoodIsland.Data.Build location, DriftwoodIsland.Data.Person person)
	{
		if (!base.CanAssign(location, person))
			return false;

		// The base rule and then the tutorial rule are checked before any cost check, so a
		// tutorial refusal happens before the missing-items view can open.
		if (!Game.Instance.TutorialCanDeploy(location, person))
		{
			BuildView.HandleView.BounceBack();
			return false;
		}

		// This person id may only work at the one named location. Any other location is refused
		// with the forage view's handle bounce and a bubble.
		if ( location.Id != "forage_adams_medicine" && person.Id == "person_weak_adam")
		{
			DriftwoodIsland.Game.ForageView.HandleView.BounceBack();
			DriftwoodIsland.Game.BubbleView.AddBubble(Localization.Get(722), PeopleView.CurrentView.transform);
			return false;
		}

		if (location.Id == "build_collection")
			return false;
		if (location.Id == "build_flag_collection")
			return false;

		if (location.IsBusyWorking())
		{
			BuildView.HandleView.BounceBack();
			BubbleView.AddBubble(Localization.Get(328), PeopleView.CurrentView.transform);
			return false;
		}

		if (location.Amount.IsFull())
		{
			BuildView.HandleView.BounceBack();
			BubbleView.AddBubble(Localization.Get(329), PeopleView.CurrentView.transform);
			return false;
		}

		if (!person.CanBuild())
		{
			BuildView.HandleView.BounceBack();
			BubbleView.AddBubble(Localization.Get(320), PeopleView.CurrentView.transform);
			return false;
		}

		// Cost is checked last, and only when the build is neither paid nor affordable. The toast
		// is added only when nothing can be bought and the build has a cost, but the missing-items
		// view opens in either case.
		if (!location.IsPayed () && !location.CanPay())
		{
			var missingInfo = MissingManager.instance.Buy(location);
			if (!missingInfo.canBuy && location.Cost != null && location.Cost.Count > 0)
			{
				ToastView.instance.AddToast(Localization.Get(166), 2.5f);
			}
			MissingView.instance.Show(missingInfo);
			BuildView.HandleView.BounceBack();
			DriftwoodIsland.Game.BubbleView.AddBubble(Localization.Get(323), PeopleView.CurrentView.transform);
			return false;
		}

		return true;
	}

	protected override void DuringWork(DriftwoodIsland.Data.Build location, List<DriftwoodIsland.Data.Person> people)
	{
		AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK);

		for (int i = 0; i < people.Count; i++)
		{
			// One skill work call per worker, each added to the progress amount.
			location.Amount.Change(people[i].FindSkill(SkillType.BUILD).Work());
		}

		if (location.Amount.IsFull())
		{
			AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated)? location.Id : location.Generated, "build", "build complete");

			if (string.IsNullOrEmpty( location.Generated) )
				AchievementManager.TriggerEvent(EventTrigger.COMPLETE_BUILD, location.Group);
			if (location.Tier.Category == BuildCategory.Tools)
			{
				AchievementManager.TriggerEvent(EventTrigger.BUILD_TOOL);
			}
			if (string.IsNullOrEmpty(location.Generated))
				AnalyticsManager.SendEvent("building_built", new Dictionary<string, object>() { { "building_id", location.Id }, { "is_upgraded", location.Tier.Level > 1 } });

			// Visible tiers get the longer sequence with a camp refresh and a one-second wait.
			// Hidden tiers animate only while the fight view is inactive, with a slower handle
			// close and a half-second wait.
			if (location.Tier.Visible)
			{
				AnimationSequence.Add(BuildView.HandleView.StartBurning());
				AnimationSequence.Add(BuildView.BurnDelay(0f, 0f, 0.5f, false));

				AnimationSequence.Add(BuildView.CloseHandleForBurn(0f, 0.2f));

				AnimationSequence.Add(BuildView.HandleView.StopBurning());

				AnimationSequence.Add(BuildView.RefreshDelay());
				AnimationSequence.Add(CampView.RefreshDelay(0.1f));
				AnimationSequence.Wait(1.0f);
			}
			else if (!FightView.instance.gameObject.activeSelf)
			{
				AnimationSequence.Add(BuildView.HandleView.StartBurning());
				AnimationSequence.Add(BuildView.BurnDelay(0f, 0f, 0.5f, false));

				AnimationSequence.Add(BuildView.CloseHandleForBurn(0f, 0.50f));

				AnimationSequence.Add(BuildView.HandleView.StopBurning());

				AnimationSequence.Add(BuildView.RefreshDelay());
				AnimationSequence.Wait(0.5f);
			}
		}

		// The base step runs after the completion animations are queued. Fullness is read again
		// afterwards, before forest and water builds are removed from the collection.
		base.DuringWork(location, people);

		if (location.Amount.IsFull())
		{
			if (location.Tier.Category == BuildCategory.Forest)
			{
				Collection.RemoveObject(location);
			}
			if (location.Tier.Category == BuildCategory.Water)
			{
				Collection.RemoveObject(location);
			}
		}

		// The sound and the return to the main screen are queued on every work tick, not only on
		// completion.
		BuildView.PlaySoundComplete();

		AnimationSequence.Add(Game.CloseToMain());
		AnimationSequence.Add(BuildView.RefreshDelay(0.1f));
	}

	protected override void AfterWork(DriftwoodIsland.Data.Build location, List<DriftwoodIsland.Data.Person> people)
	{
		base.AfterWork(location, people);

		Game.Instance.ScheduleAutoSave();
	}

	public void Upgrade(DriftwoodIsland.Data.Build fromBuild, DriftwoodIsland.Data.Build toBuild, bool showAnimations = true)
	{
		fromBuild.Lock();
		toBuild.Unlock();

		// The creation time carries over, so the upgraded build keeps the age of the one it
		// replaces.
		toBuild.CreationTime = fromBuild.CreationTime;

		AchievementManager.TriggerEvent(EventTrigger.UPGRADE, toBuild.Group);

		// The switch animation is queued only if the view currently shows the build being
		// replaced.
		if (BuildView.CurrentModel == fromBuild)
		{
			AnimationSequence.Add(BuildView.UpgradeSwitchDelay(toBuild));
		}

		AnimationSequence.Add(BuildView.RefreshDelay());
	}
}
