/*
 * Popup that shows a part or resource with its title, description and icon. When the shop sells
 * the item, it also shows a buy button labeled with the price. Setting Target redraws everything
 * through Refresh, so it is set after Init. Buying asks for confirmation first, then pays through
 * the shop, refreshes the build view and navigates back, which closes the popup.
 */
namespace DriftwoodIsland
{
	using System;

	using UnityEngine;
	using UnityEngine.UI;

	using DriftwoodIsland.Data;
	using DriftwoodIsland.Logic;

	using TMPro;

	public class PartPopupView : PopupView
	{
		[SerializeField]
		protected TextMeshProUGUI titleText;

		[SerializeField]
		protected TextMeshProUGUI descriptionText;

		[SerializeField]
		protected Image image;

		[SerializeField]
		protected Button buyButton;

		[SerializeField]
		protected TextMeshProUGUI buyText;

		protected CostGain costGain;

		protected Base target;
		public Base Target
		{
			get { return this.target; }
			// Each assignment triggers a full Refresh, even when the target is the same.
			set {
				this.target = value;
				this.Refresh();
			}
		}

		public void OnBuy()
		{
			// The confirmation callback's string argument is not read. The popup closes only when
			// TryToPay succeeds; otherwise it stays open.
			TwiceCheckView.instance.ShowWithCallback(756,
				new Action<string>(json =>
				{
					if (ShopManager.instance.TryToPay(this.costGain))
					{
						Game.BuildView.Refresh();
						Game.Navigation.Back(this.gameObject);
					}
				}));
		}

		public override void Refresh()
		{
			base.Refresh();
			this.Clear();

			// A null cost gain means the target has no shop entry, so the buy button is hidden.
			this.costGain = ShopManager.instance.GetCostGainForObject(this.target);
			if (this.costGain != null)
			{
				this.buyButton.gameObject.SetActive(true);

				string s = string.Empty;
				// All price tags are concatenated without separators into one label.
				foreach (ShopManager.PriceTag priceTag in ShopManager.instance.GetPriceTags(this.costGain))
				{
					s += DisplayUtil.ToString(priceTag, true);
				}

				this.buyText.text = s;
			}
			else
			{
				this.buyButton.gameObject.SetActive(false);
			}

			string title = string.Empty;
			string description = string.Empty;

			// Targets that are neither Part nor Resource get an empty title and description.
			if (this.target is Part)
			{
				Part p = this.target as Part;
				title = p.DescriptionInfo.Title;
				description = p.DescriptionInfo.Description;
			}
			else if (this.target is Resource)
			{
				Resource p = this.target as Resource;
				title = p.DescriptionInfo.Title;
				description = p.DescriptionInfo.Description;
			}

			this.titleText.text = title;

			this.descriptionText.text = description;

			this.image.sprite = Collection.GetIcon(this.target);
		}
	}
}
