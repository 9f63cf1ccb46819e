/*
 * Panel that lists the contents of a holiday card pack: each reward fills the image and amount
 * text at the same index with a sock icon and its count. It clears itself whenever it is disabled.
 */
using DriftwoodIsland.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class CardPackXmasAnimation : BasicView
	{
		[SerializeField]
		private Image[] images;
		[SerializeField]
		private TextMeshProUGUI[] texts;

		protected override void Awake()
		{
		}

		public void SetReward(List<StoryRewardItem> cardPack)
		{
			StopAllCoroutines();
			if(cardPack == null)
			{
				return;
			}
			// The list may not be longer than the images and texts arrays; reward types other than
			// the two sock kinds leave their slot unchanged.
			for(int i = 0; i < cardPack.Count; ++i)
			{
				var item = cardPack[i];
				var image = images[i]; 
				var text = texts[i];
				switch(item.Type)
				{
					case StoryRewardType.NormalSock:
						image.overrideSprite = Collection.GetIcon("icons_sockb", Collection.IconType.Id);
						image.SetNativeSize();
						text.text = item.Amount.ToString();
						break;
					case StoryRewardType.GoldenSock:
						image.overrideSprite = Collection.GetIcon("icons_sockb_2", Collection.IconType.Id);
						image.SetNativeSize();
						text.text = item.Amount.ToString();
						break;
				}
			}
		}

		protected override void OnEnable()
		{ }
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
