using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The cards of the gardens and of the card pack: each card is essence or a bird, of a rarity.
	/// Chances and amounts come from the garden reward settings (GlobalSettings "gardenRewards", else the defaults
	/// of RewardSettings): a card is common, rare or epic by rarityChances, essence by essenceChanceInPurchase (in
	/// the shop's pack) or essenceChanceInPlay, and essence gives essenceReward of its rarity.
	/// </summary>
	public static class GardenHelper
	{
		public const int CARD_PACK_SIZE = 3;
		public const string ESSENCE_ID = "resource_essence";

		private static readonly SkillType[] birdTypes = { SkillType.EXPLORE, SkillType.FORAGE, SkillType.BUILD, SkillType.FIGHT };

		// The texts of the birds' skills (Explore, Forage, Build, Fight) and of the rarities from Common on.
		private static readonly int[] birdTypeTexts = { 139, 141, 32145, 128 };
		private const int RARITY_TEXT = 662;

		private static RewardSettings Settings
		{
			get
			{
				string json = GlobalSettings.GetString(GlobalSettings.GARDEN_REWARDS);
				RewardSettings settings = string.IsNullOrEmpty(json) ? null : RewardSettings.FromJson(json);
				return settings ?? new RewardSettings();
			}
		}

		#region Cards

		private static RarityType RandomRarity(RewardSettings settings)
		{
			float roll = UnityEngine.Random.value;
			float sum = 0f;
			for (int i = 0; i < settings.rarityChances.Count; i++)
			{
				sum += settings.rarityChances[i];
				if (roll < sum)
					return (RarityType)Mathf.Min(i, (int)RarityType.EPIC);
			}
			return RarityType.COMMON;
		}

		private static CardInfo RandomCard(RewardSettings settings, float essenceChance)
		{
			CardInfo card = new CardInfo();
			card.rarityType = RandomRarity(settings);
			card.cardType = UnityEngine.Random.value < essenceChance ? CardType.Essence : CardType.Bird;
			card.birdType = birdTypes[UnityEngine.Random.Range(0, birdTypes.Length)];
			return card;
		}

		/// <summary>The cards of a new pack (not given yet).</summary>
		public static List<CardInfo> CreateCardPack(bool fromPlay)
		{
			RewardSettings settings = Settings;
			float essenceChance = fromPlay ? settings.essenceChanceInPlay : settings.essenceChanceInPurchase;

			List<CardInfo> pack = new List<CardInfo>();
			for (int i = 0; i < CARD_PACK_SIZE; i++)
				pack.Add(RandomCard(settings, essenceChance));
			return pack;
		}

		/// <summary>Gives the cards of a bought pack (paid for before).</summary>
		public static void OpenCardPackFromStore(List<CardInfo> pack, ItemModifier price = null)
		{
			if (pack == null)
				return;

			foreach (CardInfo card in pack)
				OpenCard(card);

			Game.PeopleView.Refresh();
			Game.ResourcesView.Refresh();
		}

		/// <summary>Gives a card won in a garden: the essence given, or the bird that joined.</summary>
		public static object OpenCardFromPlay(CardInfo card)
		{
			return OpenCard(card);
		}

		private static object OpenCard(CardInfo card)
		{
			if (card.cardType == CardType.Essence)
			{
				ItemModifier essence = EssenceReward(card.rarityType);
				if (essence.Item != null)
					essence.Item.Change(essence.Add(), ResourceChangeType.Gain, "card", card.rarityType.ToString());
				return essence;
			}

			Bird bird = GenerateBird(card.birdType, card.rarityType);
			Collection.AddObject(bird);
			Work.OnPeopleAdd.Invoke(new List<Person> { bird });
			return bird;
		}

		private static ItemModifier EssenceReward(RarityType rarity)
		{
			RewardSettings settings = Settings;
			int index = Mathf.Clamp((int)rarity, 0, settings.essenceReward.Count - 1);
			float amount = settings.essenceReward.Count > 0 ? settings.essenceReward[index] : 0f;
			return new ItemModifier { Item = Collection.GetObject<Resource>(ESSENCE_ID), Current = amount };
		}

		/// <summary>The card of a garden's reward.</summary>
		public static CardInfo GetCard(VelmeRel.Game.Garden.GardenRewardType type, VelmeRel.Game.Garden.GardenRewardRarity rarity)
		{
			return GetCard(type.ToString(), (RarityType)(int)rarity);
		}

		/// <summary>The card of a winter garden's reward.</summary>
		public static CardInfo GetCard(VelmeRel.Game.GardenWinter.GardenRewardType type, VelmeRel.Game.GardenWinter.GardenRewardRarity rarity)
		{
			return GetCard(type.ToString(), (RarityType)(int)rarity);
		}

		private static CardInfo GetCard(string type, RarityType rarity)
		{
			CardInfo card = new CardInfo();
			card.rarityType = rarity;
			card.cardType = CardType.Bird;

			switch (type)
			{
				case "PIGEON": card.birdType = SkillType.EXPLORE; break;
				case "KIWI": card.birdType = SkillType.FORAGE; break;
				case "WOODPECKER": card.birdType = SkillType.BUILD; break;
				case "ROOSTER": card.birdType = SkillType.FIGHT; break;
				default: card.cardType = CardType.Essence; break;
			}
			return card;
		}

		/// <summary>The view that shows a card's reward (a bird or the essence), from the views pool.</summary>
		public static GameObject GetCardView(object data, CardInfo card, Transform parent)
		{
			Bird bird = data as Bird;
			if (bird != null)
			{
				Transform view = PoolManager.Pools["views"].Spawn("PersonBirdView", parent);
				PersonView personView = view.GetComponent<PersonView>();
				if (personView != null)
					personView.Model = bird;
				return view.gameObject;
			}

			Transform essenceView = PoolManager.Pools["views"].Spawn("EssenceItemView", parent);
			EssenceItemView itemView = essenceView.GetComponent<EssenceItemView>();
			if (itemView != null)
			{
				itemView.Model = data as ItemModifier;
				itemView.Rarity = card.rarityType;
			}
			return essenceView.gameObject;
		}

		#endregion

		#region Birds

		/// <summary>A new bird (unlocked, not added yet) with its one skill growing with the rarity.</summary>
		public static Bird GenerateBird(SkillType birdType, RarityType rarity)
		{
			float skill = 1f + (int)rarity;
			string name = birdType.ToString().ToLowerInvariant();

			Bird bird = new Bird
			{
				Id = string.Format("bird_{0}_{1}", name, Guid.NewGuid()),
				Group = "person",
				Generated = "bird",
				IsNew = true,
				CreationTime = Hourglass.ProjectedNow,
				Rarity = rarity,
				Vanilla = false,
				Memory = new List<string>(),
				Energy = new Energy { Max = 10f, RawCurrent = 10f },
				Skills = new List<Skill> { new Skill { Type = birdType, Max = skill, RawCurrent = skill } },
				Equipment = new Equipment { CanEquipTool = false, CanEquipHat = false },
				IconInfo = new IconInfo { IconId = string.Format("bird_{0}", name), GroupIconId = "bird" },
				DescriptionInfo = new DescriptionInfo { Title = string.Format("{0} {1}", Localization.Get(RARITY_TEXT + (int)rarity),
					Localization.Get(birdTypeTexts[Array.IndexOf(birdTypes, birdType)])) }
			};
			bird.Unlock();
			return bird;
		}

		#endregion
	}
}
