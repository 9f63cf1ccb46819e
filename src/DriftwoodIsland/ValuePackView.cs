/*
 * Dialog that hosts a value pack content object and shows its price, discount, title and time
 * remaining. Show(content, data) first calls UpdateContent, which replaces any earlier content,
 * sizes the dialog from the content height and fills the buy button from the content's RawData.
 * Show then scales the dialog in from 0.2. OnShowStart starts the UpdateTime coroutine, which
 * refreshes the countdown and hides the dialog once the pack is bought. OnHideEnd destroys the
 * content, so new content must be supplied before the dialog is shown again.
 */
using System;
using System.Collections;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class ValuePackView : DialogView
	{
		[Header("Value Pack Name")]
		[SerializeField]
		private TextMeshProUGUI packNameText;

		[Header("Buy Button")]
		[SerializeField]
		private Button buyButton;

		[SerializeField]
		private Sprite buttonDiscountPrice;

		[SerializeField]
		private Sprite buttonFullPrice;

		[SerializeField]
		private TextMeshProUGUI buyButtonText;

		[SerializeField]
		private TextMeshProUGUI buyButtonOffText;

		[Header("Time")]
		[SerializeField]
		private RectTransform ribbon;

		[SerializeField]
		private TextMeshProUGUI timeLeft;

		[Header("Container")]
		[SerializeField]
		private RectTransform _container;

		private ValuePackContent _content;

		public ValuePackEvent onBuy = new ValuePackEvent();

		/// <summary>
		/// Default dialog height; UpdateContent replaces it with the content height plus padding.
		/// </summary>
		private float height = 110f;

		private const float padding = 110f;

		/// <summary>
		/// The waits are cached and reused on every countdown tick, so no new object is allocated
		/// per tick.
		/// </summary>
		private WaitForSeconds _waitMin = new WaitForSeconds(60f);

		private WaitForSeconds _waitSec = new WaitForSeconds(1f);

		public void UpdateContent(ValuePackContent content, ValuePackData data)
		{
			// Any earlier content object is destroyed before the new one takes its place.
			if (this._content != null) 
			{
				UnityEngine.Object.Destroy(this._content.gameObject);
				this._content = null;
			}
			this._content = content;
			
			RectTransform rectTransform = this._content.transform as RectTransform;
			// The height is read before the anchors and sizeDelta are changed. For example,
			// content 300 units tall gives a dialog height of 410.
			height = rectTransform.rect.height + padding;
			rectTransform.anchoredPosition = Vector2.zero;
			// Zero sizeDelta with anchors at 0 and 1 stretches the content to fill the container
			// exactly.
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.sizeDelta = Vector2.zero;
			rectTransform.SetParent(this._container, false);
			this._content.UpdateContent(data);
			buyButtonText.text = this._content.RawData.Price;
			buyButtonOffText.text = this._content.RawData.Discount;
			// The ribbon, the button sprite and the discount text all follow the same isDiscounted
			// flag.
			ribbon.gameObject.SetActive(this._content.RawData.settings.isDiscounted);
			buyButton.image.overrideSprite = this._content.RawData.settings.isDiscounted ? buttonDiscountPrice : buttonFullPrice;
			buyButtonOffText.gameObject.SetActive(this._content.RawData.settings.isDiscounted);
			packNameText.text = string.Format("<i><b><sprite name=popup_title_ornament_single></b></i><space=5>{0}<space=5><i><b><sprite name=popup_title_ornament_single></b></i>", this._content.RawData.BundleTitle);

		}

		private IEnumerator UpdateTime()
		{
			while (true)
			{
				// Time left is measured against Hourglass.ProjectedNow; the loop ends as soon as
				// the end time has passed.
				TimeSpan span = _content.RawData.settings.end - Hourglass.ProjectedNow;
				if (span <= TimeSpan.Zero)
				{
					break;
				}
				if (_content.RawData.settings.isBought)
				{
					Hide();
					break;
				}
				// Each value is a total, not a component: 90 minutes left gives hours = 1 and
				// shows "1h", while 45 minutes left gives hours = 0 and minutes = 45, showing
				// "45m".
				int hours = Mathf.FloorToInt((float)span.TotalHours);
				int minutes = Mathf.FloorToInt((float)span.TotalMinutes);
				int seconds = Mathf.FloorToInt((float)span.TotalSeconds);
				if (hours > 0)
				{
					timeLeft.SetText("{0}h", (float)hours);
					// The hour display refreshes once a minute; the minute and second displays
					// refresh every second.
					yield return _waitMin;
				}
				else if (minutes > 0)
				{
					timeLeft.SetText("{0}m", (float)minutes);
					yield return _waitSec;
				}
				else if (seconds > 0)
				{
					timeLeft.SetText("{0}", (float)seconds);
					yield return _waitSec;
				}
				else
				{
					// A positive span of less than one second clears the text and ends the
					// countdown.
					timeLeft.text = string.Empty;
					break;
				}
			}
			yield return null;
		}

		public void OnBuyClick()
		{
			// The use type is set before listeners are invoked, so they can see that the buy came
			// from this view.
			_content.RawData.UseType = ValuePackUseType.BUY_FROM_VIEW;
			onBuy.Invoke(_content.RawData);
			Game.Navigation.Back(base.gameObject);
		}

		public virtual void StartBuyAnimation(Person person)
		{
			// Does nothing when there is no person or no content loaded.
			if (person != null && _content != null)
			{
				_content.StartBuyAnimation(person);
			}
		}

		public void Show(ValuePackContent content, ValuePackData data)
		{
			UpdateContent(content, data);
			Show();
		}

		public override void Show()
		{
			OnShowStart();
			RectTransform rect = (base.transform as RectTransform);
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
			// DOKill stops any running scale tween before the scale is reset to 0.2.
			rect.DOKill();
			rect.localScale = new Vector2(0.2f, 0.2f);
			rect.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
			{
				OnShowEnd();
			});
		}

		protected override void OnShowStart()
		{
			base.OnShowStart();
			StartCoroutine(UpdateTime());
		}

		public override void Hide()
		{
			OnHideStart();
			RectTransform rect = (base.transform as RectTransform);
			// Scales down with InBack; OnHideEnd runs only after the tween completes.
			rect.DOScale(new Vector2(0.2f, 0.2f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(delegate
			{
				OnHideEnd();
			});
		}

		protected override void OnHideEnd()
		{
			UnityEngine.Object.Destroy(_content.gameObject);
			_content = null;
			base.OnHideEnd();
		}
	}
}
