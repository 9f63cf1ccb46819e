/*
 * Subclasses share serialized icon, bar and text references and display flags, and override
 * Refresh to write their value through the bar helpers. The base Refresh only sets the text colour
 * from FontManager, and ComplexColor does the same as soon as it is set. Both bar helpers drop NaN
 * and clamp progress to the 0..1 range before using it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	/// <summary>
	/// Base of the small stat rows that the location views spawn into their stats container
	/// (see <see cref="Stats"/>): an icon, a bar, a text, and how the value is written.
	/// </summary>
	public class StatView : UIBehaviour
	{
		[SerializeField]
		protected Image iconImage;

		[SerializeField]
		protected Image fullImage;

		[SerializeField]
		protected RectTransform fullImageParent;

		[SerializeField]
		protected Image energyDifImage;

		[SerializeField]
		protected TextMeshProUGUI statText;

		[SerializeField]
		protected FontReplace fontReplace;

		[SerializeField]
		protected bool showCurrent = true;

		[SerializeField]
		protected bool showMax;

		[SerializeField]
		protected bool showSign;

		[SerializeField]
		protected bool canAnimate;

		protected ComplexFontColor _color;

		public bool ShowCurrent
		{
			set { this.showCurrent = value; }
		}

		public bool ShowMax
		{
			set { this.showMax = value; }
		}

		public bool ShowSign
		{
			set { this.showSign = value; }
		}

		public bool CanAnimate
		{
			set { this.canAnimate = value; }
		}

		public Sprite FullSprite
		{
			set
			{
				if (this.fullImage != null)
				{
					this.fullImage.sprite = value;
				}
			}
		}

		public Sprite IconSprite
		{
			set
			{
				if (this.iconImage != null)
				{
					this.iconImage.sprite = value;
				}
			}
		}

		public ComplexFontColor ComplexColor
		{
			set
			{
				this._color = value;
				this.ApplyColor();
			}
		}

		public virtual void Init()
		{
		}

		public virtual void Refresh()
		{
			this.ApplyColor();
		}

		/// <summary>
		/// The base ignores forceSnap. Subclasses that animate can override this to skip the
		/// animation.
		/// </summary>
		public virtual void Refresh(bool forceSnap)
		{
			this.Refresh();
		}

		public virtual void Clear()
		{
			// Stats.Remove calls this before it despawns the view, so coroutines from one use do
			// not run on into the next spawn.
			base.StopAllCoroutines();
		}

		protected virtual void SetBarProgress(Image bar, float progress)
		{
			if (bar == null || float.IsNaN(progress))
			{
				return;
			}
			progress = Mathf.Clamp01(progress);
			// A Filled image shows progress through fillAmount. Any other image type is stretched
			// instead by moving its right anchor to that fraction of the parent.
			if (bar.type == Image.Type.Filled)
			{
				bar.fillAmount = progress;
			}
			else
			{
				bar.rectTransform.anchorMax = new Vector2(progress, bar.rectTransform.anchorMax.y);
			}
		}

		protected void SetPixelPerfectProgress(Image bar, float progress)
		{
			if (bar == null || float.IsNaN(progress))
			{
				return;
			}
			progress = Mathf.Clamp01(progress);
			RectTransform parent = bar.rectTransform.parent as RectTransform;
			int width = parent != null ? (int)parent.rect.width : 0;
			if (width > 0)
			{
				// For example, a parent 100 pixels wide and a progress of 0.257 gives Floor(25.7)
				// / 100, which is 0.25, so the bar ends on a whole pixel. When the width is zero,
				// no snapping is done.
				progress = Mathf.Floor(progress * width) / width;
			}
			bar.rectTransform.anchorMax = new Vector2(progress, bar.rectTransform.anchorMax.y);
		}

		private void ApplyColor()
		{
			// Without a colour or a text there is nothing to tint, so setting the colour before
			// the text is wired does nothing.
			if (this._color != null && this.statText != null)
			{
				this.statText.color = FontManager.Data.GetShaderColor(this._color);
			}
		}
	}
}
