/*
 * Shows one gem pack in the shop. Refresh writes the gem amount with an inline diamond sprite and
 * picks an icon and title from the model id. OnEnable fills the price label once from a fixed
 * table keyed by SKU. OnBuyClick asks the shop manager to pay, but ignores clicks that come within
 * a second of the last accepted one. When a cost/gain is handled, the view plays particles, flies
 * gem icons to the resource bar and runs its animation. Clear resets the price flag and drops the
 * model, so a reused view sets its price again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class GemShopItemView : ShopItemView<Data.ShopItem>
	{
		public override void Refresh()
		{
			base.Refresh ();

			// Set resource icon
			resourceText.text = string.Format("{0} <i><b><sprite name=\"icons_diamond\"></i></b>", CostGain.gainValue);
			
			// Any id outside the seven known packs falls back to the first pack's icon and title.
			switch (model.Id)
			{
			case "gem_shop_item_1":
				icon.sprite = Data.Collection.GetIcon<string>("gems_handful", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(190);
				break;
			case "gem_shop_item_2":
				icon.sprite = Data.Collection.GetIcon<string>("gems_bag", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(191);
				break;
			case "gem_shop_item_3":
				icon.sprite = Data.Collection.GetIcon<string>("gems_sack", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(192);
				break;
			case "gem_shop_item_4":
				icon.sprite = Data.Collection.GetIcon<string>("gems_bucket", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(193);
				break;
			case "gem_shop_item_5":
				icon.sprite = Data.Collection.GetIcon<string>("gems_box", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(194);
				break;
			case "gem_shop_item_6":
				icon.sprite = Data.Collection.GetIcon<string>("gems_chest", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(195);
				break;
			case "gem_shop_item_7":
				icon.sprite = Data.Collection.GetIcon<string>("gems_safe", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(196);
				break;
			default:
				icon.sprite = Data.Collection.GetIcon<string>("gems_handful", Data.Collection.IconType.Id);
				titleText.text = Localization.Get(190);
				break;
			}
			
			// Pack icons differ in size, so the image is resized to its sprite's native size after
			// the sprite is chosen.
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
		}
		
		/// <summary>
		/// Starts at creation time, so clicks in the first second after the view is created are
		/// also ignored.
		/// </summary>
		System.DateTime lastClicked = System.DateTime.Now;
		
		public void OnBuyClick()
		{
			//check if time allow for click
			if ((System.DateTime.Now - lastClicked) > System.TimeSpan.FromSeconds(1)) {
				lastClicked = System.DateTime.Now;
				
				if(ShopManager.instance.TryToPay(CostGain, null, null))
				{
					//keep this node but empty
				}
			}
		}

		protected override void HandleCostGain(Data.CostGain costGain)
		{
			DelayedGemAnimation ();
		}

		private void DelayedGemAnimation()
		{
			// Particles are optional; without them only the icon flight and the animation play.
			if (buyParticles != null)
			{
				buyParticles.Play();
			}

			// Five icons fly from this pack's icon to the animation target of the matching
			// resource view, taking one second with no delay.
			AnimationSequence.AnimateIcon (Data.Collection.GetObject (costGain.GainItemModifier.Item.Id), 
				icon.rectTransform, 
				Game.ResourcesView.GetView (Data.Collection.GetObject<Data.Resource> (costGain.GainItemModifier.Item.Id)).AnimationTarget, 
				5, 
				duration: 1f, 
				delay: 0f, 
				isResource: true);

			// StopAll stops any clip already playing on the Animation before it plays again.
			_animation.Play(PlayMode.StopAll);
		}

		protected override void OnEnable()
		{
			// Nothing is set before the game is ready; a later enable tries again.
			if (!Game.IsReady)
				return;

			// The price is written at most once, until Clear resets the flag.
			if (isPriceTextSet)
				return;

			var priceDict = new System.Collections.Generic.Dictionary<string, string>
			{
				{"gems.first", "6" },
				{"gems.second", "6" },
				{"gems.third", "30" },
				{"gems.fourth", "68" },
				{"gems.fifth", "128" },
				{"gems.sixth", "328" },
				{"gems.seventh", "648" },
				{"valuepack.first.discount", "2" },
				{"valuepack.first", "3" },
				{"valuepack.second.discount", "4" },
				{"valuepack.second", "5" },
				{"valuepack.third.discount", "6" },
				{"valuepack.third", "7" },
				{"valuepack.fourth.discount", "8" },
				{"valuepack.fourth", "9" },
				{"valuepack.fifth.discount", "10" },
				{"valuepack.fifth", "11" },
				{"valuepack.sixth.discount", "12" },
				{"valuepack.sixth", "13" },
				{"valuepack.seventh.discount", "14" },
				{"valuepack.seventh", "15" },
				{"valuepack.eighth.discount", "16" },
				{"valuepack.eighth", "17" },
				{"valuepack.first.weak.discount", "18" },
				{"valuepack.first.weak", "19" },
				{"valuepack.ninth.discount", "20" },
				{"valuepack.ninth", "21" },
				{"valuepack.ninth.weak.discount", "22" },
				{"valuepack.ninth.weak", "23" },
				{"gems.disc.05", "6"},
                        {"gems.disc.10", "6"},
                        {"gems.disc.20", "6"},

                        };

			// A missing SKU, or one not found in the table, leaves the price text as it was.
			if (CostGain.sku == null)
				return;
			
			string price;
			if (!priceDict.TryGetValue(CostGain.sku, out price))
				return;
			
			string currencyCode = "元";
			
			// The price and the fixed currency symbol are joined with a space and upper-cased.
			string finalString = string.Format("{0} {1}", price, currencyCode).ToUpper();
			if (!string.IsNullOrEmpty(finalString))
			{
				priceText.text = finalString;
				isPriceTextSet = true;
			}
		}

		public override void Clear ()
		{
			isPriceTextSet = false;

			// The cost/gain and model are dropped before the base clear, so a reused view does not
			// keep the previous pack's data.
			costGain = null;
			model = null;

			base.Clear ();
		}

		[Space]
		[SerializeField]
		private TextMeshProUGUI priceText;
		[SerializeField]
		private TextMeshProUGUI resourceText;
		[SerializeField]
		private TextMeshProUGUI titleText;
		[SerializeField]
		private Image icon;

		[SerializeField]
		private Animation _animation;

		[SerializeField]
		private ParticleSystem buyParticles;


		private bool isPriceTextSet = false; 
	}
}
