/*
 * Popup for starting a steam engine, with a premium gem option and a normal ad option. Init builds
 * two fixed gem costs, 90 for premium and 20 for normal, sets the panel texts and refreshes the
 * premium price. The premium price shows as free while the world has no SteamEngineGems value. A
 * premium purchase may ask for confirmation, then starts the engine free, pays and starts it, or
 * opens the missing-resources view, whose callback retries. The normal button plays an ad video,
 * and the engine view handles its success.
 */
namespace DriftwoodIsland
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	using TMPro;
	using DG.Tweening;

	using DriftwoodIsland.Data;
	using DriftwoodIsland.Logic;

	public class SteamEnginePopupView : PopupView
	{
		//upper button
		[SerializeField]
		private TextMeshProUGUI premiumText;
		[SerializeField]
		private TextMeshProUGUI premiumTextFree;
		[SerializeField]
		private TextMeshProUGUI premiumPanelText;

		//lower button
		[SerializeField]
		private Button	normalButton;
		[SerializeField]
		private Image   normalButtonIcon;
		[SerializeField]
		private Image   normalButtonImage;
		[SerializeField]
		private Sprite  buttonImageGems;
		[SerializeField]
		private Sprite  iconImageGems;

		[SerializeField]
		private bool android = false;

		[SerializeField]
		private TextMeshProUGUI normalTextAd;
		[SerializeField]
		private TextMeshProUGUI normalTextGems;
		[SerializeField]
		private TextMeshProUGUI normalPanelText;

		TimeMashineView steamEngine;
		public TimeMashineView SteamEngine
		{
			get { return this.steamEngine; }
			set { this.steamEngine = value; }
		}

		CostGain costGain;
		CostGain costGainNormal;

		protected override void OnEnable ()
		{
			base.OnEnable ();
			// Syncs the normal button with ad availability each time the popup is enabled,
			// including when it is reused from the pool.
			this.OnAdAvailable (AdsManager.instance.IsVideoAvailable);
		}

		protected override void OnDisable()
		{
			base.OnDisable ();
		}

		public override void Init()
		{
			base.Init();

			string cgXMLGems = @"<shopItem id=""steam_engine"" type=""part"">
					<cost id=""resource_gem"" value=""{0}"">
						<itemModifier id=""resource_gem"" current=""-{0}"" />
					</cost>
				</shopItem>";

			string cgXML = @"<shopItem id=""steam_engine"" type=""part"">
					<cost id=""resource_gem"" value=""{0}"">
						<itemModifier id=""resource_gem"" current=""-{0}"" />
					</cost>
				</shopItem>";

			// Premium cost of 90 gems; the template puts the value in both the cost and the
			// negative gem modifier.
			this.costGain = new CostGain(Collection.Factory.CreateXmlDocument(string.Format(cgXMLGems, 90)).FirstChild);

			// Normal cost of 20 gems, used by CommitNormalSteamStart.
			this.costGainNormal = new CostGain(Collection.Factory.CreateXmlDocument(string.Format(cgXML, 20)).FirstChild);

			this.normalTextGems.gameObject.SetActive (false);

			this.premiumPanelText.text = Localization.Get (696);
			this.normalPanelText.text = Localization.Get (698);
			this.Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();

			// Only the first price tag of the premium cost is displayed.
			ShopManager.PriceTag priceTag = ShopManager.instance.GetPriceTags (this.costGain) [0];
			if (Collection.World.SteamEngineGems == null)
			{
				// A null SteamEngineGems means the premium start is free, so the tag is treated as
				// costing nothing.
				priceTag.value = 0.0f;
			}

			// Exactly one of the free and priced labels is shown, chosen by whether the value is
			// zero.
			this.premiumTextFree.gameObject.SetActive (priceTag.value == 0.0f);
			this.premiumText.gameObject.SetActive (priceTag.value != 0.0f);
			this.premiumText.text = DisplayUtil.ToString (priceTag, true);
		}

		public void OnBuy()
		{
			ShopManager.PriceTag priceTag = ShopManager.instance.GetPriceTags (this.costGain) [0];
			if (Collection.World.SteamEngineGems == null)
			{
				priceTag.value = 0.0f;
			}
			// Abs makes the threshold comparison independent of the tag's sign.
			float amount = Mathf.Abs (priceTag.value);
			// Starts above the rush threshold need confirmation, which shows the floored amount
			// and calls CommitSteamStart with the user's answer. A free start has amount 0, so it
			// skips confirmation whenever the threshold is zero or more.
			if (amount > GlobalSettings.GetValue (GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD)) {
				ConfirmationView.instance.Show (CommitSteamStart, delegate {
					return Mathf.Abs (Mathf.FloorToInt (amount));
				});
			} else {
				CommitSteamStart (true);
			}
		}

		private void CommitSteamStart(bool isCommit){

			// A declined confirmation does nothing.
			if (!isCommit) {
				return;
			}

			//normal gem burn! time it down
			if (Collection.World.SteamEngineGems == null)
			{
				// Free start: the engine begins without any payment.
				this.steamEngine.BeginGems ();
				OnClose ();
			}
			else if (ShopManager.instance.CanPay(this.costGain))
			{
				// CanPay is checked first, so TryToPay runs only when the gems are available.
				ShopManager.instance.TryToPay(this.costGain);
				this.steamEngine.BeginGems ();
				OnClose ();
			}
			else
			{
				// When gems are short, the missing view offers the shortfall and retries the
				// purchase through the callback. Which OnBuy overload gets bound depends on the
				// callback's delegate type.
				MissingInfo missingInfo = MissingManager.instance.Buy(this.costGain);
				missingInfo.callback = OnBuy;
				MissingView.instance.Show(missingInfo);
			}
		}

		private void OnAdAvailable(bool available)
		{
			//enable the regular button
			this.normalButton.interactable = available;
		}

		/// <summary>
		/// Same three outcomes as CommitSteamStart, but for the given cost and without a
		/// confirmation step.
		/// </summary>
		private void OnBuy(CostGain cg)
		{
			//normal gem burn! time it down
			if (Collection.World.SteamEngineGems == null)
			{
				this.steamEngine.BeginGems ();
				OnClose ();
			}
			else if (ShopManager.instance.CanPay(cg))
			{
				ShopManager.instance.TryToPay(cg);
				this.steamEngine.BeginGems ();
				OnClose ();
			}
			else
			{
				MissingInfo missingInfo = MissingManager.instance.Buy(cg);
				missingInfo.callback = OnBuy;
				MissingView.instance.Show(missingInfo);
			}
		}

		public void OnNormal()
		{
			// The engine view's OnWatchSuccess handles the video result; this popup is not closed
			// here.
			AdsManager.instance.ShowVideo("Steam Engine", "Steam Engine Activation", this.steamEngine.OnWatchSuccess);
		}

		public void CommitNormalSteamStart(bool isCommit){

			if (!isCommit) {
				return;
			}

			// Charges the 20-gem normal cost and starts the engine in normal mode. If gems are
			// short, the missing view's callback goes to OnNormal, which plays the ad video
			// instead.
			if (ShopManager.instance.CanPay(this.costGainNormal))
			{
				ShopManager.instance.TryToPay(this.costGainNormal);
				this.steamEngine.BeginNormal();
				OnClose();
			}
			else
			{
				MissingInfo missingInfo = MissingManager.instance.Buy(this.costGainNormal);
				missingInfo.callback = OnNormal;
				MissingView.instance.Show(missingInfo);
			}
		}
	}
}
