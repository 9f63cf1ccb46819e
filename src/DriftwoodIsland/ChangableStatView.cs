/*
 * Shows a signed change value, picking background sprite and colour by its sign, formatting the
 * number through DisplayUtil and writing it to the text before the base refresh runs.
 */
using UnityEngine;

namespace DriftwoodIsland
{
	public class ChangableStatView : StatView
	{
		public override void Init()
		{
			// Cleared before the base Init runs, so any base logic sees no stale text.
			this.changeStr = string.Empty;
			base.Init();
		}

		public override void Refresh()
		{
			// Zero counts as positive, so a change of 0 uses the positive sprite and colour.
			this.isPositive = (this.change >= 0f);
			if (this.isPositive)
			{
				this.currentBackgroundSprite = this.positiveBackgroundSprite;
				this.currentColor = this.positiveColor;
			}
			else
			{
				this.currentBackgroundSprite = this.negativeBackgroundSprite;
				this.currentColor = this.negativeColor;
			}
			// The sprite is reassigned only when it differs.
			if (this.fullImage.sprite != this.currentBackgroundSprite)
			{
				this.fullImage.sprite = this.currentBackgroundSprite;
			}
			// The change is passed as the current value with a max of 0.
			this.changeStr = DisplayUtil.ToString(this.change, 0f, this.showCurrent, this.showMax, this.showSign, true, 2);
			this.statText.text = this.changeStr;
			base.Refresh();
		}

		[SerializeField]
		protected Sprite negativeBackgroundSprite;

		[SerializeField]
		protected Sprite positiveBackgroundSprite;

		protected Sprite currentBackgroundSprite;

		protected float change;

		[SerializeField]
		protected Color negativeColor = Color.white;

		[SerializeField]
		protected Color positiveColor = Color.white;

		protected Color currentColor = Color.white;

		protected string changeStr = string.Empty;

		protected bool isPositive = true;
	}
}
