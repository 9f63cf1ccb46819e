/*
 * Decides whether a person may be sent to an explore location, advances explore work and turns
 * searches into reward stories. CanAssign refuses, usually with a bubble and a handle bounce, for
 * tutorial limits, a reserved person, an inactive hunt, busy locations, unpaid costs and finished
 * discovery. DuringWork adds each worker's explore output and lets the base step run. For search
 * locations it then calls Search while parts remain, and it changes a full discovery into a
 * search. Search tries PartialSearch once per worker for a part, otherwise rolls for a gem or up
 * to two resources. The result is stored as a new story in the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Game = DriftwoodIsland.Game;
using AnimationSequence = DriftwoodIsland.AnimationSequence;
using ExploreHandleView = DriftwoodIsland.ExploreHandleView;
using MissingView = DriftwoodIsland.MissingView;
using ToastView = DriftwoodIsland.ToastView;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using static DriftwoodIsland.Game;

using Work = DriftwoodIsland.Logic.Work;

public class ExploreManager : LocationManager<Explore>
{ 
	public override void Assign( DriftwoodIsland.Data.Explore location, DriftwoodIsland.Data.Person person )
	{
		Work.Add(location, person);

		ExploreView.Refresh();
		LaborView.Refresh();

		if (location.Memory != null && location.Memory.Count > 0)
		{
			foreach (string memory in location.Memory)
			{
			}
		}

		var wants = Collection.GetWantsFromTrigger(location.Id);
		foreach (Want want in wants)
		{
		}
	}

	public override bool CanAssign( DriftwoodIsland.Data.Explore location, DriftwoodIsland.Data.Person person )
	{
		if (!base.CanAssign(location, person))
			return false;
		
		if( !Game.Instance.TutorialCanDeploy( location, person ) )
		{
		 	ExploreView.HandleView.BounceBack();
			return false;
		}

		if ( location.Id != "forage_adams_medicine" && person.Id == "person_weak_adam")
		{
			DriftwoodIsland.Game.ForageView.HandleView.BounceBack();
			DriftwoodIsland.Game.BubbleView.AddBubble(Localization.Get(722), PeopleView.CurrentView.transform);
			return false;
		}

		// While no hunt is active, the hunt location currently open in the view is refused with no
		// bubble or bounce.
		if ( HuntManager.instance != null )
		{
			HuntState state = HuntManager.GetState();
			if( state.Data == null || state.Type != HuntStateType.Active )
			{
				DriftwoodIsland.Data.HuntExplore currentHunt = HuntManager.GetCurrentHunt();
				if( currentHunt != null && currentHunt == ExploreView.CurrentModel )
				{
					return false;
				}
			}
		}

		if( !person.CanExplore() )
		{
			BubbleView.AddBubble(Localization.Get(320), PeopleView.CurrentView.transform);
			ExploreView.HandleView.BounceBack();
			return false;
		}
		if ( location.IsBusyWorking() )
		{
			BubbleView.AddBubble(Localization.Get(321), PeopleView.CurrentView.transform);
			ExploreView.HandleView.BounceBack();
			return false;
		}

		// Locations that have stories skip every cost and progress check below.
		if ( !location.HasStories () )
		{
			if ( !location.IsPayed () && !location.CanPay())
			{
				// An unpaid location whose discovery is already full, with a search pending
				// outside parts mode, gets the same bubble as the paid case below instead of the
				// missing-items view.
				if ( location.Discover.Amount.IsFull() && location.HasSearch() && !Collection.World.UseParts )
				{
					BubbleView.AddBubble(Localization.Get(322), PeopleView.CurrentView.transform);
					ExploreView.HandleView.BounceBack();
					return false;
				}
				else if ( !( ( location.Discover.Amount.IsFull() && location.HasSearch() && !Collection.World.UseParts ) ) )
				{
					var missingInfo = MissingManager.instance.Buy(location );
					if (!missingInfo.canBuy && location.Cost != null && location.Cost.Count > 0)
					{
						ToastView.instance.AddToast(Localization.Get(166), 2.5f);
					}
					MissingView.instance.Show(missingInfo);
					BubbleView.AddBubble(Localization.Get(323), PeopleView.CurrentView.transform);
				}
				ExploreView.HandleView.BounceBack();
				return false;
			}

			// Once paid, these refusals apply in order. First, a full discovery with a search is
			// refused outside parts mode. Next, a full discovery without a search is refused.
			// Last, a search with no parts left is refused in parts mode.
			if( location.Discover.Amount.IsFull() && location.HasSearch() && !Collection.World.UseParts)
			{
				BubbleView.AddBubble(Localization.Get(322), PeopleView.CurrentView.transform);
				ExploreView.HandleView.BounceBack();
				return false;
			}
			if( location.Discover.Amount.IsFull() && !location.HasSearch())
			{
				BubbleView.AddBubble(Localization.Get(324), PeopleView.CurrentView.transform);
				ExploreView.HandleView.BounceBack();
				return false;
			}

			if( location.IsSearch() && !location.HasAvailableParts() && Collection.World.UseParts)
			{
				ExploreView.HandleView.BounceBack();
				BubbleView.AddBubble(Localization.Get(324), PeopleView.CurrentView.transform);
				return false;
			}
		}

		return true;
	}

	protected override void BeforeWork(DriftwoodIsland.Data.Explore location, List<DriftwoodIsland.Data.Person> people)
	{
		base.BeforeWork( location, people );
	}

	protected override void DuringWork( DriftwoodIsland.Data.Explore location, List<DriftwoodIsland.Data.Person> people )
	{
		AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK);
	
		for( int i = 0; i < people.Count; i++ )
		{
			// One skill work call per worker, each added to the progress amount.
			location.Amount.Change(people[i].FindSkill( SkillType.EXPLORE ).Work());
		}

		base.DuringWork( location, people );

		// Search runs only while parts remain. If none are left afterwards, the search amount is
		// pinned at 1 of 1 and is no longer unlimited. Otherwise the search cost items are reset
		// to zero.
		if (location.IsSearch())
		{
			if (location.HasAvailableParts())
			{
				Search( location, people );
			}

			if (!location.HasAvailableParts())
			{
				location.Search.Amount.RawCurrent = 1f;
				location.Search.Amount.Max = 1f;
				location.Search.Amount.Unlimited = false;
			}
			else if (location.Search.Cost != null && location.Search.Cost.Count > 0)
			{
				foreach (ItemAmount item in location.Search.Cost)
				{
					item.RawCurrent = 0f;
				}
			}	
		}

		// Discovery turns into search once, when the discover amount fills and a search exists.
		// Generated locations are reported as "explore_friend". The level-up report is skipped
		// while the tutorial is enabled or absent.
		if( location.HasDiscover() && location.IsDiscover() && location.HasSearch() && location.Discover.Amount.IsFull() )
		{
			AchievementManager.TriggerEvent(EventTrigger.COMPLETE_EXPLORE, location.Id);
			AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : "explore_friend", "explore_discover", "explore discovered");

			location.ChangeFromDiscoverToSearch();
			if( Collection.Tutorial != null && !Collection.Tutorial.Enabled)
            {
				GHome.ReportDataLevelUp();
				
			}
		}

		ExploreView.PlaySoundComplete();

		AnimationSequence.Add(ExploreView.RefreshDelay());
	}

	public void Search (DriftwoodIsland.Data.Explore location, List<DriftwoodIsland.Data.Person> people )
	{
		Search search = location.Search;

		// The countdown in hours drives both the gem chance and the size of resource rewards.
		double hours = search.Duration.Countdown().TotalHours;
		List<ItemModifier> modifiers = new List<ItemModifier>();

		// try parts
		ItemAmount itemAmount = null;
		// One PartialSearch attempt is made per worker. With no workers no attempt is made, and
		// the random reward branch runs.
		int tryParts = people.Count;
		while (itemAmount == null && tryParts-- > 0)
		{
			itemAmount = PartialSearch(search);
		}

		bool	foundGem = false;
		bool	partRandom = itemAmount == null;

		AnalyticsManager.LocationSearch(location.Id);

		if (!partRandom)
		{
			// A change of -1 is applied to the found part, and the change it returns is copied
			// into the reward modifier.
			Change partChange = new Change() { current = -1f};
			partChange = itemAmount.Change(partChange);

			ItemModifier partModifier = new ItemModifier();
			partModifier.Item = itemAmount.Item;
			partModifier.Change(partChange);

			modifiers.Add(partModifier);
			AnalyticsManager.PartFound(itemAmount.Item.Id, location.Id);
			AnalyticsManager.TaskCompletes(location.Id, "explore_search", "parts found");
		}
		else
		{ 
			float searchGemBaseAmount = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_GEM_BASE_AMOUNT);
			float searchGemRandomPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_GEM_RANDOM_PERCENT) / 100f;

			float searchResourceRandomPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_RANDOM_PERCENT) / 100f;
			float searchResourceMinPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_MIN_PERCENT) / 100f;
			float searchResourceMaxPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_MAX_PERCENT) / 100f;

			// The gem chance starts at 0.01 and grows by 0.01 per hour, capped at 0.30. For
			// example, 5 hours gives 0.06, and 29 hours or more gives 0.30.
			float searchChanceMaximum = Mathf.Clamp(0.01f + (0.01f * (float)hours), 0.01f, 0.30f);

			Resource gemModel = Collection.GetObject<Resource>("resource_gem");
			Resource essenceModel = Collection.GetObject<Resource>("resource_essence");

			foundGem = UnityEngine.Random.value < searchChanceMaximum;

			if (foundGem)
			{
				ItemModifier gemModifier = new ItemModifier();
				gemModifier.Item = gemModel;
				// The gem amount is the base scaled by a random factor within plus or minus the
				// percent, rounded up. A base of 10 with 20% gives 8 to 12.
				gemModifier.Current = Mathf.Ceil(searchGemBaseAmount * UnityEngine.Random.Range(1.0f - searchGemRandomPercent, 1.0f + searchGemRandomPercent));
				modifiers.Add(gemModifier);
				AnalyticsManager.TaskCompletes(location.Id, "explore_search", "gems found", (int)gemModifier.Current);
			}
			else
			{
				float maximumRewardResources = 1f;

				List<Resource> allResources = Collection.GetGroup<Resource>("resource", true).ToList();
				allResources.Remove(gemModel);
				allResources.Remove(essenceModel);

				// Sealed resources, the gem and essence are never search rewards. Walking the list
				// backwards keeps each removal from skipping the next entry.
				for (int i = allResources.Count - 1; i >= 0; i--)
				{
					Resource model = allResources[i];

					if(model.IsSealed())
					{
						allResources.Remove(model);
					}
				}

				if (hours > 1.0)
				{
					// Searches longer than an hour scale rewards by the hours raised to the
					// resource random percent. For example, 4 hours at 50% gives a multiplier of
					// 2.
					maximumRewardResources = (float)Mathf.Pow((float)hours, searchResourceRandomPercent);
				}

				// At most two resources are picked, without repeats. When fewer than two are
				// available, the multiplier is doubled.
				int resourceAmount = Mathf.Min(2, allResources.Count);
				maximumRewardResources *= (resourceAmount < 2) ? 2 : 1;

				while (resourceAmount-- > 0)
				{
					ItemModifier resourceModifier = new ItemModifier();
					int allResourceIndex = UnityEngine.Random.Range(0, allResources.Count);
					Resource selectedResource = allResources[allResourceIndex];
					allResources.RemoveAt(allResourceIndex);
					resourceModifier.Item = selectedResource;
					// The amount is rounded up from four factors multiplied together: the
					// multiplier, the resource's max, a random fraction between the min and max
					// percent, and a factor within plus or minus the random percent.
					resourceModifier.Current = Mathf.Ceil(maximumRewardResources * selectedResource.Amount.Max * UnityEngine.Random.Range(searchResourceMinPercent, searchResourceMaxPercent) * UnityEngine.Random.Range(1.0f - searchResourceRandomPercent, 1.0f + searchResourceRandomPercent));
					modifiers.Add(resourceModifier);
				}
				AnalyticsManager.TaskCompletes(location.Id, "explore_search", "resources found");
			}
		}

		bool story_containsPart = false;
		foreach ( ItemModifier modifier in modifiers)
		{
			// Set when any reward is a part. In that case the description uses the "was" and
			// "nothing found" labels instead of the found or generic text.
			story_containsPart |= modifier.Item is DriftwoodIsland.Data.Part;
		}

		Story story					= new Story();
		story.Lock					= new Lock();

		// A new GUID keeps each generated story id distinct.
		story.Id					= string.Format("story_part_{0}", Guid.NewGuid());
		story.CreationTime			= Hourglass.ProjectedNow;
		story.Group					= "story";
		story.People				= people.ToList();
		story.Location				= location;
		story.IsNew					= true;

		string label_was			= Localization.Get(337);
		string label_found			= Localization.Get(338);
		string textDescription		= Localization.Get(339);
		string label_nothingFound	= Localization.Get(340);
		string story_title			= Localization.Get(2539);

		string was_nothing			= label_was + " " + label_nothingFound;
		string textDescription2		= foundGem ? label_found : textDescription;

		// The "\\n" puts a literal backslash and n into the markup, not a line break.
		string storyContent			= string.Format("<story id=\"{0}\"><description>{1}</description>\\n", story.Id, story_containsPart? was_nothing: textDescription2);
		// Each reward appears once as a display block here, and again in the gain list of the
		// "next" choice below.
		foreach (ItemModifier modifier in modifiers)
		{
			storyContent	+= $@"<textBlock background=""true"">
									<description>+{modifier.Current}</description>
									<image type=""icon"" id=""{modifier.Item.Id}"" />
								</textBlock>";
		}
		storyContent 				+= $@"<choice id=""next"">
						<title>{story_title}</title>
						<gain>";
		foreach(ItemModifier modifier in modifiers)
		{
			storyContent			+= $@"<itemModifier id=""{modifier.Item.Id}"" current=""{modifier.Current}"" />";
		}
		storyContent += "</gain></choice>";
		// Searches that have a parts list get a part shop addon in the story.
		if (search.Parts != null)
		{
			storyContent 				+= string.Format($"<addon type=\"PartShop\" />");
		}
		storyContent				+= "</story>";

		story.Telling				= storyContent;
		story.Content               = story.Telling;

		story.Generated = "search";

		Collection.AddStory( story.Id, story );
	}

	protected override void AfterWork( DriftwoodIsland.Data.Explore location, List<DriftwoodIsland.Data.Person> people )
	{
		// The handle's timer tick is reset before the base step runs, and an autosave is scheduled
		// afterwards.
		ExploreHandleView handleView = ExploreView.HandleView as ExploreHandleView;
		if (handleView != null)
			handleView.ForceTimerTickReset();

		base.AfterWork(location, people);

		Game.Instance.ScheduleAutoSave();
	}

	private ItemAmount PartialSearch(Search search)
	{
		// Parts own consecutive slices of [0,1] sized by their Chance, and the first slice
		// containing the random value is picked. With chances 0.2 and 0.3, a value of 0.35 picks
		// the second part, while 0.6 falls past every slice and the method returns null.
		float selected = UnityEngine.Random.value;

		float old = 0f;
		float part = 0f;

		for (int i = 0; i < search.Parts.Count; i++)
        {
			old = part;
			part = part + search.Parts[i].Chance;

			if(selected >= old && selected <= part)
            {
				// An empty part is not returned and the loop goes on. Later slices start above the
				// drawn value, so the next one can only match when the value sits exactly on its
				// lower edge.
				if (!search.Parts[i].IsEmpty())
				{
					return search.Parts[i];
				}
            }

        }

		return null;
    }
}
