/*
 * Shows one shop entry that unlocks a character for essence. Init spawns a pooled character view
 * into the container. Refresh rebuilds the cost/gain from the model, fills in the character, name
 * and skills, and sets a progress track. It also switches the button between its buy and unlock
 * looks depending on whether the player can afford the item. OnBuyClick pays through the shop
 * manager when payment is possible and otherwise opens the card pack view. Clear returns the
 * character view to the pool, and Refresh calls Init again when it finds none, so a cleared item
 * can be refreshed again.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PathologicalGames;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class EssenceShopItemView : ShopItemView<Data.ShopItem>
	{
		/// <summary>
		/// Holds the affordability worked out by the last Refresh; reading it does not recompute
		/// anything.
		/// </summary>
		public bool CanBuy
		{
			get
			{
				return canBuy;
			}
		}

		public override void Init()
		{
			base.Init ();
			
			// The null check makes Init spawn at most one character view, so repeated calls do not
			// stack several views in the container.
			if (characterView == null)
			{
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
				// The scale is reset to 1 so that the container's scale, set in Refresh, alone
				// decides the character's size.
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

			// Rebuilt from the current model on every refresh, so the gain id and cost used below
			// belong to the item now shown.
			costGain = new Data.ShopCostGain(model, model);

			// Check if player has buyable character
			var person = Data.Collection.GetObject<Data.Person> (costGain.gainId);
			characterView.Person = person;
			
			// Set Scale of character
			if (characterView.Person != null) {
				// The character is scaled to half the reference image's preferred height. With a
				// preferred height of 200 and a character rect 250 high, diff is 100 / 250 = 0.4.
				float spritePreferredHeight = sizeReference.GetComponent<Image> ().preferredHeight * 0.5f;
				float characterHeight = (characterView.transform as RectTransform).rect.height;
				float diff = spritePreferredHeight / characterHeight;
				characterContainer.transform.localScale = Vector2.one;
				characterContainer.transform.localScale = new Vector2 (diff, diff);
			}
			
			// The title goes on the first line, with the description under it in a smaller,
			// colored font; with no person the label is empty.
			personName.text = person != null ? string.Format ("{0}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", person.DescriptionInfo.Title, person.DescriptionInfo.Description) : string.Empty;
			
			skillListView.Person = person;

			// Show Essence value
                        float currentEssence = Mathf.Abs(costGain.CostItemModifier.Current);
                        float playerEssence = costGain.CostItemModifier.Item.Amount.Current;

			// Approximately lets an owned amount equal to the cost within float rounding count as
			// enough. When the item is not affordable, the track shows the fraction owned: 20 of
			// 50 essence gives 0.4.
			canBuy = (currentEssence <= playerEssence) || Mathf.Approximately (currentEssence, playerEssence);
                        float progressValue = canBuy ? 1f : playerEssence / currentEssence;
			
            // Affordable items get the unlock sprite, text and color, and the rest get the buy
            // set.
            if (canBuy)
            {
                button.image.overrideSprite = unlockSprite;

                priceText.text = Localization.Get(541).ToUpper();
				((Graphic)priceText).color = FontManager.Data.GetShaderColor(unlockColor);
            }
            else
            {
                button.image.overrideSprite = buySprite;

                priceText.text = Localization.Get(206).ToUpper();
				((Graphic)priceText).color = FontManager.Data.GetShaderColor(buyColor);
            }

			essenceStatView.UpdateTrack (progressValue);
		}

		public override void Clear()
		{
			// Remove player
			if (characterView != null)
			{
				// The view goes back to the "views" pool and the reference is cleared, so the next
				// Init or Refresh spawns a new one.
				PoolManager.Pools["views"].Despawn(characterView.transform);
                characterView.Init();
				characterView = null;
			}

			base.Clear();
		}

		public void OnBuyClick()
		{
			// Buying is switched off right after a successful check, so a later click cannot pay a
			// second time.
			if (!EnableBuying)
				return;

			if (ShopManager.instance.CanPay(CostGain))
			{
				EnableBuying = false;
		
				ShopManager.instance.TryToPay(CostGain, null, null);

                // Gems spent are reported only when the cost item is the gem resource; any other
                // currency reports 0.
                int gemsSpent = ((Data.Base)CostGain.CostItemModifier.Item).Id == "resource_gem" ? (int)CostGain.CostItemModifier.Current : 0;
                // The detail string holds the cost amount, the cost item id, the word "unlocks"
                // and the gained id.
                AnalyticsManager.EconomyTransaction("Buy Survivor", string.Format ("{0} {1}, {2} {3} ", (int)CostGain.CostItemModifier.Current, CostGain.CostItemModifier.Item.Id, "unlocks", costGain.gainId), gemsSpent, "Shop Screen - Survivors section");
			}
			else
			{
				CardPackView.instance.Show();
			}
		}

		[Space]
		[SerializeField]
		private Button button;
		[SerializeField]
		private Sprite buySprite;
		[SerializeField]
		private Sprite unlockSprite;

		[SerializeField]
		private TextMeshProUGUI priceText;
		[SerializeField]
		private TextMeshProUGUI personName;
		
		[SerializeField]
		private RectTransform characterContainer;
		[SerializeField]
		private RectTransform sizeReference;

		[SerializeField]
		private SkillListView skillListView;

        [SerializeField]
        public RectTransform AnimationTarget;

		[SerializeField]
		private TrackerStatView essenceStatView;

		[Space]
		[SerializeField]
		private ComplexFontColor buyColor;
		[SerializeField] 
		private ComplexFontColor unlockColor;

		private CharacterView characterView;

        private bool canBuy;
	}
}
