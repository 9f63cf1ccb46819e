using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// The forage locations. A forage with consumables (potions, pearls, tools, hats) is used at once: each
	/// person sent there takes one (WorkConsume). Any other forage is worked over its duration by a person who
	/// can forage and gives its item amount when the work ends.
	/// </summary>
	public class ForageManager : LocationManager<Forage>
	{
		public static new ForageManager Instance;

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		public override bool CanAssign(Forage location, Person person)
		{
			if (!base.CanAssign(location, person))
			{
				BounceBack();
				return false;
			}

			if (!Game.Instance.TutorialCanDeploy(location, person))
			{
				BounceBack();
				return false;
			}

			if (location.HasConsumables())
			{
				if (location.ItemAmount == null || location.ItemAmount.IsEmpty())
				{
					BounceBack();
					return false;
				}
				return true;
			}

			if (!person.CanForage() || location.IsBusyWorking())
			{
				BounceBack();
				return false;
			}

			if (!location.IsPayed() && !location.CanPay())
			{
				BounceBack();
				return false;
			}

			return true;
		}

		private static void BounceBack()
		{
			if (Game.ForageView != null && Game.ForageView.HandleView != null)
				Game.ForageView.HandleView.BounceBack();
		}

		public override void Assign(Forage location, Person person)
		{
			Work.Add(location, person);

			Game.ForageView.Refresh();
		}

		protected override void DuringWork(Forage location, List<Person> people)
		{
			AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK);

			if (location.HasConsumables())
			{
				WorkConsume(location, people, true);
			}
			else if (location.ItemAmount != null && location.ItemAmount.Item != null)
			{
				for (int i = 0; i < people.Count; i++)
				{
					location.ItemAmount.Item.Change(new Change { current = location.ItemAmount.Current }, ResourceChangeType.Gain, "forage", location.Id);
				}

				if (location.Amount != null)
					for (int i = 0; i < people.Count; i++)
						location.Amount.Change(people[i].FindSkill(SkillType.FORAGE).Work());
			}

			base.DuringWork(location, people);

			AnimationSequence.Add(Game.ForageView.RefreshDelay());
			Game.PeopleView.Refresh();
		}

		/// <summary>
		/// Gives each person one of the forage's consumables: a tool or a hat is equipped, a buff (potion, pearl)
		/// applies its modifiers. Each one used is taken from the forage's item amount.
		/// </summary>
		public void WorkConsume(Forage forage, List<Person> people, bool showEffect)
		{
			if (forage == null || forage.ItemAmount == null || people == null)
				return;

			Item item = forage.ItemAmount.Item;

			foreach (Person person in people)
			{
				if (person == null || forage.ItemAmount.IsEmpty())
					break;

				if (item is Tool)
				{
					person.Equip(item as Tool);
				}
				else if (item is Hat)
				{
					person.Equip(item as Hat);
				}
				else if (item is Buff)
				{
					bool heals = false;
					foreach (Modifier modifier in (item as Buff).Modifiers)
					{
						if (modifier is EnergyModifier)
						{
							person.Add(modifier as EnergyModifier, showEffect);
							heals = true;
						}
						else
						{
							person.Add(modifier);
						}
					}

					if (item.Generated == "pearl")
						AchievementManager.TriggerEvent(EventTrigger.CONSUME_PEARL);
					else if (heals)
						AchievementManager.TriggerEvent(EventTrigger.HEAL);
				}

				forage.ItemAmount.Change(new Change { current = -1f });
			}

			// a made consumable is gone once used
			if (forage.ItemAmount.IsEmpty() && !string.IsNullOrEmpty(forage.Generated) && Collection.GetObject(forage.Id) == forage)
				Collection.RemoveObject(forage);
		}
	}
}
