/*
 * Fills a row of card images from a card pack. For each card it picks a face sprite from the card
 * type, either essence or one of four bird sprites chosen by skill, and a corner sprite from the
 * rarity. Sprites are set through overrideSprite, so each Image keeps its assigned sprite
 * underneath. Awake and OnEnable are overridden as empty, so the base behaviour for those steps
 * does not run here, while OnDisable and Clear both stop running coroutines.
 */
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class CardPackAnimation : BasicView
	{
		[SerializeField]
		private Image[] images;

		[SerializeField]
		private Image[] corners;

		[SerializeField]
		private Sprite spriteEpic;

		[SerializeField]
		private Sprite spriteRare;

		[SerializeField]
		private Sprite spriteCommon;

		[SerializeField]
		private Sprite spriteWoodpecker;

		[SerializeField]
		private Sprite spriteRooster;

		[SerializeField]
		private Sprite spriteKiwi;

		[SerializeField]
		private Sprite spritePigeon;

		[SerializeField]
		private Sprite spriteEssence;

		protected override void Awake()
		{
		}

		/// <summary>
		/// Card i goes to images[i] and corners[i], so both arrays must be at least as long as the
		/// pack. A card type, skill or rarity not listed in the switches leaves that image's
		/// previous override sprite in place.
		/// </summary>
		public void SetReward(List<CardInfo> cardPack)
		{
			StopAllCoroutines();
			for (int i = 0; i < cardPack.Count; i++)
			{
				CardInfo cardInfo = cardPack[i];
				Image image = images[i];
				Image image2 = corners[i];
				switch (cardInfo.cardType)
				{
				case CardType.Essence:
					image.overrideSprite = spriteEssence;
					break;
				case CardType.Bird:
					switch (cardInfo.birdType)
					{
					case SkillType.EXPLORE:
						image.overrideSprite = spritePigeon;
						break;
					case SkillType.FORAGE:
						image.overrideSprite = spriteKiwi;
						break;
					case SkillType.BUILD:
						image.overrideSprite = spriteWoodpecker;
						break;
					case SkillType.FIGHT:
						image.overrideSprite = spriteRooster;
						break;
					}
					break;
				}
				switch (cardInfo.rarityType)
				{
				case RarityType.COMMON:
					image2.overrideSprite = spriteCommon;
					break;
				case RarityType.RARE:
					image2.overrideSprite = spriteRare;
					break;
				case RarityType.EPIC:
					image2.overrideSprite = spriteEpic;
					break;
				}
			}
		}

		protected override void OnEnable()
		{
		}

		protected override void OnDisable()
		{
			Clear();
		}

		public override void Clear()
		{
			base.Clear();
			StopAllCoroutines();
		}
	}
}
