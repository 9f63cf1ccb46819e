/*
 * Builds and runs a sliding popup whose body is assembled from a GardenPop's list of typed
 * entries. AddContent stores the entries, data and close callback, then AddContentInternal walks
 * the list, spawning pooled rows into the scroll content and setting up the fixed OK, buy-moves
 * and buy-bomb buttons. A page or buy-button entry stops the walk and leaves the OK callback set
 * to resume from the next entry. OnOkClick runs the stored callback or hides; Hide slides out, and
 * OnHideEnd clears the rows, deactivates the popup, then fires the close callback once.
 */
using System;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopup : BaseBehaviour {

		[Header("Head")]
		[SerializeField] private GameObject popupHead;
		[SerializeField] private TextMeshProUGUI popupHeadText;

		[Space]
		[Header("Content References")]
		[SerializeField] private GameObject popupContent;
		[SerializeField] private ScrollRect popupScrollRect;
		[SerializeField] private Image shade;

		[SerializeField] private Button buttonOk;
		[SerializeField] private TextMeshProUGUI buttonOkText;
		[SerializeField] private Button buttonBuyMoves;
		[SerializeField] private TextMeshProUGUI buttonBuyMovesPriceText;
		[SerializeField] private Button buttonBuyBomb;
		[SerializeField] private TextMeshProUGUI buttonBuyBombPriceText;

		private GameGarden garden;
		private GardenPop content;
		/// <summary>
		/// Run by OnOkClick instead of Hide; every AddContent(index) resets it, and reward,
		/// page-like and buttonStory entries set it.
		/// </summary>
		private UnityAction callback;
		/// <summary>
		/// Fired once after the slide-out finishes, then cleared; ClearCloseCallback drops it
		/// beforehand.
		/// </summary>
		private UnityAction callbackClose;
		/// <summary>
		/// Handed to the reward row, which reparents it when it is a GameObject.
		/// </summary>
		private object data;

		/// <summary>
		/// Rows spawned by AddPrefab; ClearItems returns them to the pool and HasContent reads the
		/// count.
		/// </summary>
		private List<Poolable> items = new List<Poolable>();
		private CanvasGroup _canvasGroup;
		/// <summary>
		/// True while the slide-out tween runs, so a second Hide call returns early instead of
		/// restarting it.
		/// </summary>
		private bool isHiding = false;

		private CanvasGroup canvasGroup
		{
			get {
				if(_canvasGroup == null) {
					_canvasGroup = GetComponent<CanvasGroup>();
				}
				return _canvasGroup;
			}
		}

		/// <summary>
		/// Starts the popup inactive with the shade transparent and hidden, so the first ShowShade
		/// fades in from zero.
		/// </summary>
		public void Init(GameGarden garden) {
			this.garden = garden;
			gameObject.SetActive(false);
			shade.color = Color.clear;
			shade.gameObject.SetActive(false);

			callback = null;
			callbackClose = null;
		}

		private void ClearItems() {
			foreach(Poolable item in items) {
				item.Destroy();
			}
			items.Clear();
		}

		private Poolable AddPrefab(string prefab) {
			Poolable item = Pooler.Spawn<Poolable>(prefab, popupScrollRect.content);
			items.Add(item);
			return item;
		}

		public bool HasContent {
			get {
				return items.Count > 0;
			}
		}

		/// <summary>
		/// Entry point for a new popup: stores its entries, reward data and close callback, then
		/// builds from the first entry.
		/// </summary>
		public void AddContent(GardenPop pop, object data, UnityAction callback) {
			this.data = data;
			this.callbackClose = callback;
			this.content = pop;
			AddContent();
		}

		/// <summary>
		/// Also the resume point for paged content: index is the first entry to build. Old rows,
		/// the OK callback and button state are reset first, so each page starts with only the OK
		/// button showing and no header.
		/// </summary>
		public void AddContent(int index = 0) {
			this.canvasGroup.interactable = true;
			
			this.callback = null;
			this.ClearItems();
			buttonOk.gameObject.SetActive(true);
			buttonBuyMoves.gameObject.SetActive(false);
			buttonBuyBomb.gameObject.SetActive(false);
			popupHead.gameObject.SetActive(false);
			AddContentInternal(index);
		}

		private void AddContentInternal(int index = 0) {
			try {
				// Walks entries from index to the end, unless a page or buy-button entry returns
				// early.
				for(var i = index; i < content.content.Count; i++) {
					var pop = content.content[i];
					switch(pop.type) {
						case "score":
							AddPrefab("GardenPopupScore").GetComponent<GardenPopupScore>().Init(garden);
							break;

						case "recipes":
							foreach(GardenChain chain in garden.chains) {
								// Only chains with an unlock level below the current level get a
								// row; at level 5 a chain unlocking at 5 is skipped and one
								// unlocking at 4 is listed.
								if(chain.addition.unlockLevel >= garden.model.level.level) {
									continue;
								}
								AddPrefab("GardenPopupText").GetComponent<GardenPopupText>().Init(string.Format(pop.Text, chain.Name));
								AddPrefab("GardenPopupTileIcons").GetComponent<GardenPopupTileIcons>().Init(garden, chain);
							}
							break;

						case "levelstart":
							popupHead.gameObject.SetActive(true);
							popupHeadText.text = string.Format("{0} {1}", Localization.Get(536), garden.model.level.level);
							AddPrefab("GardenPopupLevelStart").GetComponent<GardenPopupLevelStart>().Init(garden).AddGoals();
							AddPrefab("GardenPopupLevelStart").GetComponent<GardenPopupLevelStart>().Init(garden).AddReward();
							break;

						case "reward":
							var reward = AddPrefab("GardenPopupReward").GetComponent<GardenPopupReward>().Init(garden, this.data);
							
							this.buttonOkText.text = pop.Text;
							// Replaces the plain OK behaviour: the reward animates first and Hide
							// runs when it completes.
							this.callback = () => {
								AudioController.Play("button_click");
								reward.Animate(Hide);
							};
							break;

						case "title":
							popupHead.gameObject.SetActive(true);
							popupHeadText.text = pop.Text;
							break;

						case "text":
							AddPrefab("GardenPopupText").GetComponent<GardenPopupText>().Init(pop.Text);
							break;

						case "chainAnimate": {
							// pop.Text is upper-cased and parsed as a GardenAdditionType name;
							// text naming no member throws, which ends the walk through the catch
							// below.
							var chain = garden.GetChain((GardenAdditionType)Enum.Parse(typeof(GardenAdditionType), pop.Text.ToUpper()));
							if(chain != null) {
								AddPrefab("GardenPopupTileIcon").GetComponent<GardenPopupTileIcon>().Init(chain);
							}
							break;
						}

						case "chain": {
							var chain = garden.GetChain((GardenAdditionType)Enum.Parse(typeof(GardenAdditionType), pop.Text.ToUpper()));
							if(chain != null) {
								AddPrefab("GardenPopupTileIcons").GetComponent<GardenPopupTileIcons>().Init(garden, chain);
							}
							break;
						}

						case "image":
							AddPrefab("GardenPopupImage").GetComponent<GardenPopupImage>().Init(pop.Text, pop.background, pop.value);
							break;

						case "buttonOk":
							AddPrefab("GardenPopupButton").GetComponent<GardenPopupButton>().Init(garden, pop.Text, Hide);
							break;

						case "buttonBuyBomb":
						case "buttonBuyMoves":
						case "page":
							// These entries end a page: the walk stops here and OK rebuilds from
							// the next entry. For entries [text, page, text] the first view shows
							// one text; OK calls AddContent(2) to show the second, and with no
							// page left OK then hides.
							if(pop.type == "buttonBuyMoves") {
								buttonOk.gameObject.SetActive(false);
								buttonBuyMoves.gameObject.SetActive(true);
								buttonBuyMovesPriceText.text = "" + GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_MOVES_COST);
							} else if(pop.type == "buttonBuyBomb") {
								buttonOk.gameObject.SetActive(false);
								buttonBuyBomb.gameObject.SetActive(true);
								buttonBuyBombPriceText.text = "" + GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_BOMB_COST);
							} else if(pop.type == "page") {
								this.buttonOkText.text = pop.Text;
							}
							// Scrolled to the top both before and after the forced rebuild, so the
							// new page opens at its first row.
							this.popupScrollRect.verticalNormalizedPosition=1;
							int next = i+1;
							this.callback = () => AddContent(next);
							LayoutRebuilder.ForceRebuildLayoutImmediate(popupScrollRect.content);
							LayoutRebuilder.MarkLayoutForRebuild(popupHeadText.rectTransform);
							LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);
							this.popupScrollRect.verticalNormalizedPosition=1;
							return;

						case "button":
							this.buttonOk.gameObject.SetActive(true);
							this.buttonBuyMoves.gameObject.SetActive(false);
							this.buttonOkText.text = pop.Text;
							break;

						case "buttonStory":
							this.buttonOk.gameObject.SetActive(true);
							this.buttonBuyMoves.gameObject.SetActive(false);
							this.buttonOkText.text = pop.Text;
							string story = pop.value;
							// Captures the story value; a later entry that sets callback replaces
							// this one.
							this.callback = () => {
								garden.TriggerStory(story);
								Hide();
							};
							break;
					}
				}
			} catch (Exception) {}
			// Runs after a full walk or after an exception stops it partway, so rows added before
			// the failure are still laid out and the view is scrolled to the top.
			LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);
			LayoutRebuilder.MarkLayoutForRebuild(popupHeadText.rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);
			this.popupScrollRect.verticalNormalizedPosition=1;
		}

		public void ClearCloseCallback() {
			callbackClose = null;
		}

		//== BUTTONS ==================================================================================================

		public void OnBuyBombClick() {
			garden.SpecialBuyShovelEnd();
		}

		public void OnBuyMovesClick() {
			garden.SpecialBuyMovesEnd();
		}

		public void OnOkClick() {
			AudioController.Play("button_click");
			if(callback != null) {
				callback();
			} else {
				Hide();
			}
		}

		public void OnCloseClick() {
			AudioController.Play("button_click");
			Hide();
		}

		//== VIEWS ==================================================================================================

		public void ShowShade() {
			shade.gameObject.SetActive(true);
			shade.DOKill();
			shade.DOFade(0.7f, 0.2f);
		}

		public void HideShade() {
			shade.DOKill();
			shade.DOFade(0f, 0.2f).OnComplete(()=>{
				shade.gameObject.SetActive(false);
			});
		}

		/// <summary>
		/// Slides in from 300 units right after a 0.3 s delay; killing tweens first also stops a
		/// slide-out in progress, so its OnHideEnd does not run.
		/// </summary>
		public void Show() {
			ShowShade();

			gameObject.SetActive(true);				
			rectTransform.DOKill();
			isHiding = false;
			rectTransform.anchoredPosition = new Vector2(300, 0);
			rectTransform.DOAnchorPosX(0, 0.5f).SetDelay(0.3f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
		}

		private void OnShowEnd() {}

		/// <summary>
		/// Stops coroutines and any running tween, then slides 300 units left; cleanup waits for
		/// OnHideEnd.
		/// </summary>
		public void Hide() {
			if(isHiding) return;
			isHiding = true;
			StopAllCoroutines();

			rectTransform.DOKill();
			rectTransform.DOAnchorPosX(-300, 0.5f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
		}

		private void OnHideEnd() {
			isHiding = false;
			HideShade();

			ClearItems();
			gameObject.SetActive(false);

			LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);
			LayoutRebuilder.MarkLayoutForRebuild(popupHeadText.rectTransform);
			LayoutRebuilder.MarkLayoutForRebuild(popupScrollRect.content);

			// Cleared before invoking, so the callback can open a new popup through AddContent and
			// set a fresh close callback that survives.
			if (callbackClose != null) {
				var closeCallback = callbackClose;
				callbackClose = null;
				closeCallback();
			}
		}

		/// <summary>
		/// Releases rows, tweens, callbacks and the garden reference without the slide-out.
		/// </summary>
		public void Destroy() {
			StopAllCoroutines();
			ClearItems();

			shade.DOKill();
			callbackClose = null;
			content = null;
			callback = null;
			rectTransform.DOKill();
			isHiding = false;
			garden = null;
		}
	}
}
