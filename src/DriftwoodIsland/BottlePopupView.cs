/*
 * Popup that offers a rewarded video for a reward bottle. Clicking plays the bottle's video and
 * closes the popup, and the watch button stays enabled only while an ad video is available. Init
 * reads the bottle's settings, so Bottle must be set before Init, as
 * PopupManagerView.CreatePopupBottle does.
 */
namespace DriftwoodIsland
{
	using UnityEngine;
	using UnityEngine.UI;

	using TMPro;
	using DG.Tweening;

	using DriftwoodIsland.Data;
	using DriftwoodIsland.Logic;

	public class BottlePopupView : PopupView
	{
		[SerializeField]
		private TextMeshProUGUI watchAdText;

		[SerializeField]
		private TextMeshProUGUI payGemsText;

		[SerializeField]
		private TextMeshProUGUI descriptionText;

		[SerializeField]
		private Image buttonImage;
		[SerializeField]
		private Image buttonIcon;

		[SerializeField]
		private Sprite greenButtonSprite;
		[SerializeField]
		private Sprite standbyIconSprite;

		[SerializeField]
		private TMP_FontAsset chineseFont;

		[SerializeField]
		private Material chineseFontMaterial;

		RewardBottle bottle;
		public RewardBottle Bottle
		{
			get { return bottle; }
			set { bottle = value; }
		}

		int bottleUses;
		CostGain costGain;

		[SerializeField]
		private Button WatchButton;

		public void OnClick()
		{
			// The video is started before OnClose, which begins navigating this popup away.
			this.bottle.PlayVideo();
			this.OnClose();
		}

		public override void Init()
		{
			base.Init();

			string cgXML = @"<shopItem id=""bottle_speed_up"" type=""part"">
					<cost id=""resource_gem"" value=""{0}"">
						<itemModifier id=""resource_gem"" current=""-{0}"" />
					</cost>
				</shopItem>";

			// Falls back to zero when no "bottles_used" value is stored.
			if (!Collection.TryGetInt("bottles_used", out this.bottleUses))
			{
				this.bottleUses = 0;
			}

			// Fills the XML template with the bottle's price in both the cost value and the
			// negative gem modifier: a price of 5 gives value "5" and current "-5".
			this.costGain = new CostGain(Collection.Factory.CreateXmlDocument(string.Format(cgXML, this.bottle.bottleSettings.Price)).FirstChild);

			this.descriptionText.text = Localization.Get(209);
			this.payGemsText.gameObject.SetActive(false);

			WatchButton.interactable = AdsManager.instance.IsVideoAvailable;
		}

		private void Update()
		{
			// Polled every frame so the button follows ad availability while the popup is open.
			WatchButton.interactable = AdsManager.instance.IsVideoAvailable;
		}
	}
}
