/*
 * Fills one row of the winter reward list from a WinterReward. A locked reward gets the shadow
 * colour on both texts and on the icon, no check mark, and the locked border. An unlocked reward
 * shows plain text and a map snapshot of its location, and it shows the completed border and the
 * check only once completed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WinterRewardViewItem : UIBehaviour {
	[SerializeField]
	private Sprite borderLocked;
	[SerializeField]
	private Sprite borderCompleted;
	
	[SerializeField]
	private Image mapIconBorder;
	[SerializeField]
	private RawImage mapIcon;
	[SerializeField]
	private TextMeshProUGUI title;
	[SerializeField]
	private TextMeshProUGUI subtitle;
	[SerializeField]
	private Image rewardIcon;
	[SerializeField]
	private Image rewardCheck;

	[SerializeField]
	private Material shadowMaterial;
	[SerializeField]
	private Color shadowColor;

	public void Init(WinterReward reward) {
		string titleText = Localization.Get(reward.titleId);
		string subtitleText = Localization.Get(reward.subtitleId);
		if (!reward.unlocked) {
			// The texts are wrapped in a rich-text colour tag that takes the shadow colour as an
			// RGBA hex string.
			title.text = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(shadowColor), titleText);
			subtitle.text = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(shadowColor), subtitleText);

			rewardIcon.material = shadowMaterial;
			rewardIcon.color = shadowColor;

			rewardCheck.gameObject.SetActive(false);

			mapIconBorder.overrideSprite = borderLocked;
		} else {
			title.text = titleText;
			subtitle.text = subtitleText;

			rewardIcon.material = null;
			rewardIcon.color = Color.white;

            DriftwoodIsland.Game.ExploreView.SnapshotThumb(reward.locationId, mapIcon);

			rewardCheck.gameObject.SetActive(reward.completed);

			mapIconBorder.overrideSprite = (reward.completed) ? borderCompleted : null;
		}
		// An empty localized text hides its label in either state.
		title.gameObject.SetActive(!string.IsNullOrEmpty(titleText));
		subtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitleText));
		rewardIcon.overrideSprite = DriftwoodIsland.Data.Collection.GetIcon(reward.rewardIcon, DriftwoodIsland.Data.Collection.IconType.Id);
		// The icon is sized to the sprite chosen above.
		rewardIcon.SetNativeSize();
	}

	/// <summary>
	/// Has no body; WinterRewardView calls it before despawning the item.
	/// </summary>
	public void Destroy() {
	}
}
