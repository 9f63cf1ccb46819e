/*
 * Shows one character for sale with its portrait, name, energy bar, skills and price. Like the
 * essence item, it spawns a pooled character view in Init and rebuilds the cost/gain from the
 * model in Refresh. Buying goes through a confirmation dialog. If the player can pay, the view
 * pays, starts the unlock animation, logs analytics and plays a sound. If not, it asks the missing
 * manager what is lacking and shows the missing view, whose callback runs OnBuyClick again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using PathologicalGames;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class PersonShopItemView : ShopItemView<Data.ShopItem>
	{
		public override void Init()
		{
			base.Init ();

			// The null check makes Init spawn at most one pooled character view.
			if (characterView == null)
			{
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
				characterView.transform.localScale = Vector3.one;
				
				characterView.Init();
			}
		}

		public override void Refresh()
		{
			base.Refresh ();

			if (characterView == null)
			{
				Init();
			}

			costGain = new Data.ShopCostGain(model, model);

			// Show a compact working string of the price tag 
			string priceString = string.Empty;
			// Each tag overwrites the string, so the text shown is that of the last price tag
			// returned.
			foreach (var priceTag in ShopManager.instance.GetPriceTags (CostGain)) 
			{
				priceString = DisplayUtil.ToString(priceTag, true, true, false, true, false);
			}

			// Check if player has buyable character
			var person = Data.Collection.GetObject<Data.Person> (costGain.gainId);
			characterView.Person = person;

			// Set Scale of character
			if (characterView.Person != null) {
				// Same scaling as the essence item: half the reference image's preferred height
				// divided by the character's rect height.
				float spritePreferredHeight = sizeReference.GetComponent<Image> ().preferredHeight * 0.5f;
				float characterHeight = (characterView.transform as RectTransform).rect.height;
				float diff = spritePreferredHeight / characterHeight;
				characterContainer.transform.localScale = Vector2.one;
				characterContainer.transform.localScale = new Vector2 (diff, diff);
			}
			
			personName.text = person != null ? string.Format ("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", person.DescriptionInfo.Title, person.DescriptionInfo.Description) : string.Empty;

			// Make Energy bar
			var energy = new Data.Energy();
			if (person != null) {
				energy.Max = person.Energy.Max;
				energy.RawCurrent = person.Energy.RawCurrent;
				energy.Min = person.Energy.Min;
			}

			
			energyView.SetEnergy(energy, true);
			
			skillListView.Person = person;

			priceText.text = priceString;

		}

		public override void Clear()
		{
            // Remove player
            if (characterView != null)
            {
                // The view goes back to the "views" pool and the reference is cleared, so the next
                // Init spawns a new one.
                PoolManager.Pools["views"].Despawn(characterView.transform);
                characterView.Init();
                characterView = null;
            }


			base.Clear();
		}

		public void OnBuyClick()
		{
			if (!EnableBuying)
				return;

			// Show twice check view before unlocking character 
			TwiceCheckView.instance.ShowWithCallback (757, (string json) => {
				if (ShopManager.instance.CanPay(CostGain))
				{
					// Switched off before paying, so further clicks during the purchase stop at
					// the EnableBuying check.
					EnableBuying = false;
					ShopManager.instance.TryToPay(CostGain, null, null);
					StartBuyAnimation();
					int gemsSpent = ((Data.Base)CostGain.CostItemModifier.Item).Id == "resource_gem" ? (int)CostGain.CostItemModifier.Current : 0;
					if(gemsSpent != 0)
					{
						// Logged only when gems were the cost, and as an absolute value.
						AnalyticsManager.GemsSpent("Buy a character from shop", costGain.ShopItem.Id, Mathf.Abs(gemsSpent));
					}
					AudioController.Play("rush_button_click");
                    AnalyticsManager.EconomyTransaction("Buy Survivor", string.Format ("{0} {1}, {2} {3} ", (int)CostGain.CostItemModifier.Current, CostGain.CostItemModifier.Item.Id, "unlocks", costGain.gainId), gemsSpent, "Shop Screen - Survivors section");
				}
				else
				{
					MissingInfo missingInfo = MissingManager.instance.Buy(CostGain);
					// A toast appears only when the missing manager reports that the item cannot
					// be bought at all; the missing view opens in both cases.
					if (!missingInfo.canBuy)
						ToastView.instance.AddToast(Localization.Get(166), 2.5f);

					// Once the missing resources are dealt with, the whole click flow runs again,
					// confirmation dialog included.
					missingInfo.callback = new System.Action(OnBuyClick);
					MissingView.instance.Show(missingInfo);	
				}
			}, null);
		}

		private void StartBuyAnimation()
		{
			var person = Data.Collection.GetObject<Data.Person> (costGain.gainId);

			Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);

			// Hide visibility of person while animating
			characterContainer.gameObject.SetActive (false);
		}
		
		[Space]
		[SerializeField]
		private TextMeshProUGUI priceText;
		[SerializeField]
		private TextMeshProUGUI personName;

		[SerializeField]
		private RectTransform characterContainer;
		[SerializeField]
		private RectTransform sizeReference;

		[SerializeField]
		private EnergyView energyView;
		[SerializeField]
		private SkillListView skillListView;

		[SerializeField]
		public RectTransform AnimationTarget;

		private CharacterView characterView;
	}
}
