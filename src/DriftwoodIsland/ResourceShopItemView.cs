/*
 * Shows a shop row that sells one resource for gems. Each Refresh rebuilds a ShopCostGain from the
 * model, computes the gain with CalculateRefill at 0.2, and derives the cost from that gain; it
 * then fills in the title, price, amount and a per-resource store icon. Update refreshes the row
 * whenever the cost item's current amount changes. A click either asks for confirmation through
 * TwiceCheckView when the cost can be paid, or opens the missing-resource flow with a retry. A
 * confirmed purchase pays, credits the resource, unlocks it if locked, logs the trade and plays
 * the buy animation.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland {
	public class ResourceShopItemView : ShopItemView<ShopItem> {
		[SerializeField] TextMeshProUGUI titleText;
		[SerializeField] TextMeshProUGUI priceText;
		[SerializeField] TextMeshProUGUI resourceText;
		[SerializeField] Image icon;
		[SerializeField] Animation _animation;
		[SerializeField] ParticleSystem buyParticles;
		[SerializeField] Image bestValue;
		ShopCostGain shopCostGain;
		/// <summary>
		/// Starts at float.MinValue so that the first Update with a real amount sees a difference
		/// and triggers a Refresh.
		/// </summary>
		float cachedCurrentResource = float.MinValue;

		protected override void OnEnable () {
			base.OnEnable ();
			// Re-enabling refreshes only after an earlier Refresh has built shopCostGain and the
			// game is ready.
			if (shopCostGain != null && Game.IsReady)
				Refresh ();
		}

		public override void Refresh () {
			base.Refresh ();

			shopCostGain = new ShopCostGain (model, null);

			if (shopCostGain == null)
				return;
			shopCostGain.GainItemModifier = ShopManager.instance.CalculateRefill (shopCostGain, 0.2f);
			shopCostGain.CostItemModifier = ShopManager.instance.CalculateCost (shopCostGain.GainItemModifier);
			titleText.text = string.Format ("{0} {1}", Localization.Get (206), Localization.Get (shopCostGain.GainItemModifier.Item.DescriptionInfo.TitleId)).ToUpper ();
			// priceText is overwritten on each pass, so the icon from the last price tag is the
			// one that remains. The price is shown rounded up from its absolute value, so -12.3
			// displays as 13.
			foreach (ShopManager.PriceTag priceIcon in ShopManager.instance.GetPriceTags (CostGain)) {
				priceText.text = string.Format ("{0}<i><b><sprite name=\"{1}\"></i></b>", Mathf.CeilToInt (Mathf.Abs (shopCostGain.CostItemModifier.Current)), priceIcon.icon.name);
			}
			resourceText.text = string.Format ("{0} <i><b><sprite name=\"{1}\"></i></b>", Mathf.CeilToInt (Mathf.Abs (shopCostGain.GainItemModifier.Current)), Collection.GetIcon<Base> (Collection.GetObject<Base> (CostGain.gainId)).name);

			// Picks the store icon for the gained resource. Any id not listed keeps its previous
			// sprite.
			switch (CostGain.gainId) {
				case "resource_food":
					icon.sprite = Collection.GetIcon<string> ("store_food");
					if (bestValue != null && bestValue.gameObject.activeSelf) {
						bestValue.gameObject.SetActive (false);
					}
					break;
				case "resource_wood":
					icon.sprite = Collection.GetIcon<string> ("store_wood");
					if (bestValue.gameObject.activeSelf == false) {
						bestValue.gameObject.SetActive (false);
					}
					break;
				case "resource_stone":
					icon.sprite = Collection.GetIcon<string> ("store_stone");
					if (bestValue != null && bestValue.gameObject.activeSelf) {
						bestValue.gameObject.SetActive (false);
					}
					break;
				case "resource_rope":
					icon.sprite = Collection.GetIcon<string> ("store_rope");
					if (bestValue != null && bestValue.gameObject.activeSelf) {
						bestValue.gameObject.SetActive (false);
					}
					break;
				case "resource_metal":
					icon.sprite = Collection.GetIcon<string> ("store_metal");
					if (bestValue != null && bestValue.gameObject.activeSelf) {
						bestValue.gameObject.SetActive (false);
					}
					break;
				case "resource_coal":
					icon.sprite = Collection.GetIcon<string> ("store_coal");
					if (bestValue != null && bestValue.gameObject.activeSelf) {
						bestValue.gameObject.SetActive (false);
					}
					break;
			}
			icon.SetNativeSize ();
		}

		//buy for gem button
		public void OnBuyClick () {
			if (ShopManager.instance.CanPay (shopCostGain.CostItemModifier)) {
				Debug.Log("TwiceCheck View");
				TwiceCheckView.instance.ShowWithCallback(756, (json => {
					TwiceCheckCallBack();
				}));
			} else {
				MissingInfo info = MissingManager.instance.Buy (shopCostGain);
				// After the missing-resource flow, the callback retries OnBuyClick, which checks
				// the balance again.
				info.callback = OnBuyClick;
				MissingView.instance.Show (info);
			}
		}

		private void TwiceCheckCallBack() {
			// A zero cost skips the purchase. The resource is credited only if TryToPay succeeds.
			if (!Mathf.Approximately (shopCostGain.CostItemModifier.Current, 0f)) {
				if (ShopManager.instance.TryToPay (shopCostGain.CostItemModifier, "Buy resources with gems", CostGain.ShopItem.Id)) {
					shopCostGain.GainItemModifier.Item.Change (shopCostGain.GainItemModifier.Add (), ResourceChangeType.Buy);

					if (CostGain.GainItemModifier.Item.IsLocked ()) {
						CostGain.GainItemModifier.Item.Unlock ();
					}

					// Both amounts are cast to int, which truncates them. The animation and log
					// entry run only when a nonzero amount was bought, while the resources view
					// refreshes after any successful payment.
					var resourceType = (int)CostGain.CostItemModifier.Current;
					var bought = (int)CostGain.GainItemModifier.Current;
					if (bought != 0) {
						AnalyticsManager.EconomyTransaction ("Buy Resource", $"{resourceType} {CostGain.CostItemModifier.Item.Id}, {bought} {costGain.GainItemModifier.Item.Id} ", resourceType, "Shop Screen - Resources section");
						DelayedAnimation ();
					}
					Game.ResourcesView.Refresh ();
				}
			}
		}

		void DelayedAnimation () {
			_animation.Play (PlayMode.StopAll);
			AnimationSequence.AnimateIcon (Collection.GetObject (costGain.GainItemModifier.Item.Id), icon.rectTransform, Game.ResourcesView.GetView (Collection.GetObject<Resource> (costGain.GainItemModifier.Item.Id)).AnimationTarget, 5, 1f, 0f);
			if (buyParticles != null) {
				buyParticles.Play ();
			}
		}

		void Update () {
			// These guards let Update run safely before the first Refresh and after Clear.
			if (CostGain is null)
				return;
			if (CostGain.CostItemModifier is null)
				return;
			if (CostGain.CostItemModifier.Item is null)
				return;
			if (CostGain.CostItemModifier.Item.Amount is null)
				return;

			if (!Mathf.Approximately (CostGain.CostItemModifier.Item.Amount.Current, cachedCurrentResource)) {
				cachedCurrentResource = CostGain.CostItemModifier.Item.Amount.Current;
				Refresh ();
			}
		}

		public override void Clear () {
			// Drops both cost-gain references before the base clear, so Update's null guard stops
			// at once.
			shopCostGain = null;
			costGain = null;
			base.Clear ();
		}
	}
}
