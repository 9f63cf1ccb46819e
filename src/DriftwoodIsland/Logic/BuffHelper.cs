using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// The consumables that the game makes while playing. Potions heal a survivor and pearls raise a skill;
	/// each one is a forage of its own (generated "Potion" / "pearl") holding one of them, used when a survivor
	/// is sent there (ForageManager.WorkConsume). The heal builds (Potion, PotionThree, PotionFive: 1, 3 or 5
	/// potions for gems) and the pearl builds (for resources) make them: a want registered for each such build
	/// gives its consumables when the build is complete, after which the build can be made again.
	/// </summary>
	public static class BuffHelper
	{
		public enum HealType
		{
			Potion,
			PotionThree,
			PotionFive,
			Medicine,
			Pill
		}

		public const string PEARL = "pearl";
		public const string POTION_ICON = "consumables_potion_red";
		public const string PEARL_ICON = "consumables_buffbeadorange";

		private const int POTION_TITLE_ID = 154;
		private const int PEARL_TITLE_ID = 676;
		private const float POTION_HEAL = 25f;
		private const int POTION_GEM_PRICE = 10;

		private static bool listening;

		#region Resources

		/// <summary>A random resource that the player has (not gems or essence).</summary>
		public static Resource GetRandomResource()
		{
			List<Resource> resources = Collection.GetGroup<Resource>("resource", true)
				.FindAll(x => x != null && !x.IsSealed() && x.Id != "resource_gem" && x.Id != "resource_essence");

			if (resources.Count == 0)
				return Collection.GetObject<Resource>("resource_food");

			return resources[UnityEngine.Random.Range(0, resources.Count)];
		}

		#endregion

		#region Potions

		/// <summary>How much a potion of the heal type heals.</summary>
		public static EnergyModifier GetHealEffect(HealType type)
		{
			Buff potion = Collection.GetObject<Buff>(POTION_ICON);
			if (potion != null && potion.Modifiers != null)
			{
				EnergyModifier modifier = potion.Modifiers.OfType<EnergyModifier>().FirstOrDefault();
				if (modifier != null)
					return modifier;
			}
			return new EnergyModifier { Current = POTION_HEAL };
		}

		public static void GeneratePotions(int amount)
		{
			GeneratePotions(amount, GetHealEffect(HealType.Potion).Current);
		}

		public static void GenerateHeal(int amount)
		{
			GeneratePotions(amount);
		}

		/// <summary>The potions of a buyer pack, each healing the given energy.</summary>
		public static void GenerateBuyerPackPotion(float heal, int amount)
		{
			GeneratePotions(amount, heal);
		}

		private static void GeneratePotions(int amount, float heal)
		{
			for (int i = 0; i < amount; i++)
			{
				Buff potion = new Buff
				{
					Id = string.Format("potion_{0}", Guid.NewGuid()),
					Group = "consumables",
					Generated = HealType.Potion.ToString(),
					IconInfo = new IconInfo { IconId = POTION_ICON, GroupIconId = POTION_ICON },
					DescriptionInfo = new DescriptionInfo { TitleId = POTION_TITLE_ID, Title = Localization.Get(POTION_TITLE_ID) },
					Modifiers = new List<Modifier> { new EnergyModifier { Current = heal } }
				};
				AddConsumable(potion, HealType.Potion.ToString());
			}

			RefreshForage();
		}

		#endregion

		#region Pearls

		private static readonly SkillType[] pearlSkills = { SkillType.EXPLORE, SkillType.FORAGE, SkillType.BUILD, SkillType.FIGHT };

		/// <summary>Pearls, each raising one random skill by one.</summary>
		public static void GeneratePearls(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				SkillType skill = pearlSkills[UnityEngine.Random.Range(0, pearlSkills.Length)];
				Buff pearl = new Buff
				{
					Id = string.Format("pearl_{0}", Guid.NewGuid()),
					Group = "consumables",
					Generated = PEARL,
					IconInfo = new IconInfo { IconId = PEARL_ICON, GroupIconId = PEARL_ICON },
					DescriptionInfo = new DescriptionInfo { TitleId = PEARL_TITLE_ID, Title = Localization.Get(PEARL_TITLE_ID) },
					Modifiers = new List<Modifier> { new SkillModifier { Type = skill, Max = 1f, Current = 1f } }
				};
				AddConsumable(pearl, PEARL);
			}

			RefreshForage();
		}

		#endregion

		#region Consumables

		/// <summary>A forage that holds one consumable.</summary>
		private static void AddConsumable(Buff buff, string generated)
		{
			Collection.AddObject(buff);
			buff.Unlock();

			Forage forage = new Forage
			{
				Id = string.Format("forage_{0}", buff.Id),
				Group = "forage",
				Generated = generated,
				IsNew = true,
				CreationTime = Hourglass.ProjectedNow,
				Cost = new List<ItemAmount>(),
				Amount = new Amount { Unlimited = true },
				Duration = new Duration(),
				IconInfo = buff.IconInfo,
				DescriptionInfo = buff.DescriptionInfo,
				ItemAmount = new ItemAmount { Item = buff, Max = 1f, RawCurrent = 1f }
			};
			Collection.AddObject(forage);
			forage.Unlock();
		}

		private static void RefreshForage()
		{
			if (Game.IsReady && Game.ForageView != null)
				Game.ForageView.Refresh();
		}

		#endregion

		#region Builds

		private static int PotionCount(HealType type)
		{
			switch (type)
			{
				case HealType.PotionThree: return 3;
				case HealType.PotionFive: return 5;
				default: return 1;
			}
		}

		/// <summary>A heal build: it costs gems (fewer a potion for more potions) and makes its potions at once.</summary>
		public static Build CreateHealBuild(HealType type)
		{
			int count = PotionCount(type);
			int price = Mathf.CeilToInt(POTION_GEM_PRICE * count * (count > 1 ? 0.8f : 1f));

			Build build = CreateGeneratedBuild(string.Format("build_heal_{0}", type.ToString().ToLowerInvariant()), type.ToString(), POTION_ICON, POTION_TITLE_ID, count);
			build.Cost.Add(new ItemAmount { Item = Collection.GetObject<Resource>("resource_gem"), Max = price, RawCurrent = 0f });
			return build;
		}

		public static void GeneratePotionBuilding(HealType type)
		{
			Build build = CreateHealBuild(type);
			if (Collection.GetObject(build.Id) != null)
				return;

			AddBuild(build);
		}

		/// <summary>The pearl build of the given level: it costs resources that grow with the level.</summary>
		public static void GeneratePearlBuilding(int level)
		{
			Build build = CreateGeneratedBuild(string.Format("build_pearl_{0}", level), PEARL, PEARL_ICON, PEARL_TITLE_ID, 1);
			Resource resource = GetRandomResource();
			if (resource != null)
			{
				float amount = Mathf.Ceil(Mathf.Max(10f, resource.Amount.Max * 0.1f) * level * ShopManager.instance.GetResourceWeight(resource));
				build.Cost.Add(new ItemAmount { Item = resource, Max = amount, RawCurrent = 0f });
			}
			build.Duration.Minutes = 5 * level;

			if (Collection.GetObject(build.Id) != null)
				return;

			AddBuild(build);
		}

		private static Build CreateGeneratedBuild(string id, string generated, string iconId, int titleId, int tierLevel)
		{
			return new Build
			{
				Id = id,
				Group = "build",
				Generated = generated,
				IsNew = true,
				CreationTime = Hourglass.ProjectedNow,
				Tier = new Tier { Id = id, Level = tierLevel, Category = BuildCategory.Cook, Visible = false },
				IconInfo = new IconInfo { IconId = iconId, GroupIconId = iconId },
				DescriptionInfo = new DescriptionInfo { TitleId = titleId, Title = Localization.Get(titleId) },
				Amount = new Amount { Max = 1f, RawCurrent = 0f },
				Duration = new Duration(),
				Cost = new List<ItemAmount>(),
				Parts = new List<ItemAmount>()
			};
		}

		private static void AddBuild(Build build)
		{
			Collection.AddObject(build);
			build.Unlock();
			RegisterWant(build);
		}

		/// <summary>
		/// The want that gives a generated build's consumables each time the build is complete; the build is then
		/// made ready again.
		/// </summary>
		public static void RegisterWant(Build build)
		{
			if (build == null || string.IsNullOrEmpty(build.Generated))
				return;

			string gain;
			if (build.Generated == PEARL)
			{
				gain = "<pearls num=\"1\"/>";
			}
			else
			{
				HealType type;
				if (!Enum.TryParse(build.Generated, out type))
					return;
				gain = string.Format("<potions num=\"{0}\"/>", PotionCount(type));
			}

			string wantId = string.Format("want_generated_{0}", build.Id);
			if (Collection.GetWant(wantId) == null)
			{
				string xml = string.Format(@"<want id=""{0}"" count=""infinite"">
					<trigger><one id=""{1}""/></trigger>
					<check><locationComplete><one id=""{1}""/></locationComplete></check>
					<gain>{2}</gain>
				</want>", wantId, build.Id, gain);

				Want want = Collection.Factory.CreateWant(Collection.Factory.CreateXMLReader(xml));
				Collection.AddWant(want);
			}

			if (!listening)
			{
				listening = true;
				LocationManager<Build>.OnAfterWork.AddListener(ResetGenerated);
			}
		}

		/// <summary>A complete generated build starts over: nothing built and its cost unpaid.</summary>
		private static void ResetGenerated(Build build, List<Person> people)
		{
			if (build == null || string.IsNullOrEmpty(build.Generated) || build.Amount == null || !build.Amount.IsFull())
				return;

			if (build.Generated != PEARL && !Enum.IsDefined(typeof(HealType), build.Generated))
				return;

			build.Amount.ChangeToEmpty();
			if (build.Cost != null)
			{
				foreach (ItemAmount cost in build.Cost)
				{
					if (cost != null)
						cost.ChangeToEmpty();
				}
			}
		}

		#endregion
	}
}
