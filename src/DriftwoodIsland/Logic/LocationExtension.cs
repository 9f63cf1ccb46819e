using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// What the game asks of its locations: their work (occupied, busy, rush, cancel), their cost, their stories,
	/// the stage of an exploration (discover, then search for parts), the consumables of a forage and the
	/// production of a labor.
	/// </summary>
	public static class LocationExtension
	{
		public const string GEM_ID = "resource_gem";

		#region Lock

		/// <summary>Locks the location and ends the work on it.</summary>
		public static void Lock(this Location location)
		{
			if (location == null)
				return;

			Work.Cancel(location);
			LockExtension.Lock(location);
		}

		public static void Unlock(this Location location)
		{
			LockExtension.Unlock(location);
		}

		#endregion

		#region Work

		/// <summary>Someone is assigned to the location.</summary>
		public static bool IsOccupied(this Location location)
		{
			return location != null && location.Assignment != null && location.Assignment.People != null && location.Assignment.People.Count > 0;
		}

		/// <summary>The work on the location has started and runs.</summary>
		public static bool IsBusyWorking(this Location location)
		{
			return location.IsOccupied() && location.Assignment.State == AssignmentState.WORK;
		}

		/// <summary>The work on the location has run its time and waits to end.</summary>
		public static bool IsDoneWorking(this Location location)
		{
			return location.IsBusyWorking() && location.Assignment.Countdown() <= TimeSpan.Zero;
		}

		public static void Rush(this Location location)
		{
			Work.Rush(location);
		}

		public static void Cancel(this Location location)
		{
			Work.Cancel(location);
		}

		#endregion

		#region Cost

		/// <summary>Every cost of the location has been paid.</summary>
		public static bool IsPayed(this Location location)
		{
			if (location == null || location.Cost == null)
				return true;

			return location.Cost.All(x => x == null || x.Item == null || x.IsPayed());
		}

		/// <summary>The player has all that the location still costs.</summary>
		public static bool CanPay(this Location location)
		{
			if (location == null || location.Cost == null)
				return true;

			return location.Cost.All(x => x == null || x.Item == null || x.IsPayed() || x.CanPay());
		}

		/// <summary>Pays the location's costs from the player's items (only when all of them can be paid).</summary>
		public static bool Pay(this Location location)
		{
			if (!location.CanPay())
				return false;

			if (location.Cost != null)
			{
				foreach (ItemAmount itemAmount in location.Cost)
				{
					if (itemAmount != null && itemAmount.Item != null && !itemAmount.IsPayed())
						itemAmount.Pay("location", location.Id);
				}
			}
			return true;
		}

		public static bool ContainsGemCost(this Location location)
		{
			return location != null && location.Cost != null && location.Cost.Any(x => x != null && x.Item != null && x.Item.Id == GEM_ID);
		}

		#endregion

		#region Stories

		public static bool HasStories(this Location location)
		{
			return location != null && location.Stories != null && location.Stories.Count > 0;
		}

		public static void AddStory(this Location location, Story story)
		{
			if (location == null || story == null)
				return;

			if (location.Stories == null)
				location.Stories = new List<Story>();

			if (!location.Stories.Contains(story))
				location.Stories.Add(story);
		}

		public static void RemoveStory(this Location location, Story story)
		{
			if (location == null || location.Stories == null || story == null)
				return;

			location.Stories.Remove(story);
		}

		public static void RemoveStory(this Location location, string storyId)
		{
			if (location == null || location.Stories == null)
				return;

			location.Stories.RemoveAll(x => x != null && x.Id == storyId);
		}

		#endregion

		#region Explore

		public static bool HasDiscover(this Explore explore)
		{
			return explore != null && explore.Discover != null;
		}

		public static bool HasSearch(this Explore explore)
		{
			return explore != null && explore.Search != null;
		}

		/// <summary>The exploration is in its discover stage.</summary>
		public static bool IsDiscover(this Explore explore)
		{
			return explore.HasDiscover() && explore.Amount == explore.Discover.Amount;
		}

		/// <summary>The exploration is in its search stage.</summary>
		public static bool IsSearch(this Explore explore)
		{
			return explore.HasSearch() && explore.Amount == explore.Search.Amount;
		}

		/// <summary>Parts are still to be found at the search.</summary>
		public static bool HasAvailableParts(this Explore explore)
		{
			return explore.HasSearch() && explore.Search.Parts != null && explore.Search.Parts.Any(x => x != null && x.Item != null && !x.IsEmpty());
		}

		/// <summary>The exploration was discovered: from now on it is searched (its amount, duration and cost are the search's).</summary>
		public static void ChangeFromDiscoverToSearch(this Explore explore)
		{
			if (!explore.HasSearch())
				return;

			explore.Amount = explore.Search.Amount;
			explore.Duration = explore.Search.Duration;
			explore.Cost = explore.Search.Cost;
		}

		/// <summary>The enemy of the exploration's story, if it holds a fight.</summary>
		public static Enemy GetEnemy(this Explore explore)
		{
			if (!explore.HasStories())
				return null;

			foreach (Story story in explore.Stories)
			{
				Enemy enemy = story != null ? StoryManager.GetEnemy(story) : null;
				if (enemy != null)
					return enemy;
			}
			return null;
		}

		/// <summary>The garden of the exploration's story, if it holds one.</summary>
		public static Garden GetGarden(this Explore explore)
		{
			if (!explore.HasStories())
				return null;

			foreach (Story story in explore.Stories)
			{
				Garden garden = story != null ? StoryManager.GetGarden(story) : null;
				if (garden != null)
					return garden;
			}
			return null;
		}

		#endregion

		#region Forage

		/// <summary>The forage gives things that are used at once (tools, hats, potions, pearls) rather than resources.</summary>
		public static bool HasConsumables(this Forage forage)
		{
			return forage != null && forage.ItemAmount != null && forage.ItemAmount.Item != null && !(forage.ItemAmount.Item is Resource);
		}

		#endregion

		#region Labor

		public static bool HasProduction(this Labor labor)
		{
			return labor != null && labor.ItemModifier != null && labor.ItemModifier.Item != null;
		}

		/// <summary>
		/// What a person makes at the labor in an hour: the labor's item modifier, scaled by its base factor and by
		/// its skill factor times the person's forage skill (unscaled when the labor has no factors).
		/// </summary>
		private static float HourlyProduction(Labor labor, Person person)
		{
			float rate = labor.ItemModifier.Current;
			if (labor.BaseFactor == 0f && labor.SkillFactor == 0f)
				return rate;

			Skill skill = person.FindSkill(SkillType.FORAGE);
			float skillValue = skill != null ? skill.Current : 0f;
			return rate * (labor.BaseFactor + labor.SkillFactor * skillValue);
		}

		/// <summary>What the people at the labor make between start and end.</summary>
		public static ItemModifier Production(this Labor labor, DateTime start, DateTime end)
		{
			ItemModifier result = new ItemModifier { Item = labor.HasProduction() ? labor.ItemModifier.Item : null };
			if (!labor.HasProduction() || !labor.IsOccupied() || end <= start)
				return result;

			foreach (Person person in labor.Assignment.People)
			{
				TimeSpan worked = Work.TimeWorked(person, start, end);
				result.Current += (float)worked.TotalHours * HourlyProduction(labor, person);
			}
			return result;
		}

		/// <summary>What the labor makes in an hour with the people producing there at the given time.</summary>
		public static ItemModifier Calculate(this Labor labor, DateTime time)
		{
			ItemModifier result = new ItemModifier { Item = labor.HasProduction() ? labor.ItemModifier.Item : null };
			if (!labor.HasProduction() || !labor.IsOccupied())
				return result;

			foreach (Person person in labor.Assignment.People)
			{
				if (Work.IsProducing(person, time))
					result.Current += HourlyProduction(labor, person);
			}
			return result;
		}

		#endregion
	}
}
