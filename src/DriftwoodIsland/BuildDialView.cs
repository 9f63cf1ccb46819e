/*
 * Drives the build menu dial. It takes Build models from BuildManager and first adds any missing
 * generated pearl and potion builds. It then spawns a pooled view for each model and files that
 * view under one of four category tab views, using the maps that Init fills. ProcessViews sorts
 * each tab's views and shows a separator wherever the category changes. The open and close
 * coroutines tween the dial, handle and top bar, swap cameras and canvas sorting orders, then
 * chain into the base dial steps. Init must run before any view is added, because Add(BuildView)
 * looks up categoryToCategoryView.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System;
using PathologicalGames;

namespace DriftwoodIsland
{
	using static DriftwoodIsland.Data.Collection;
	public class BuildDialView : VerticalDialView<Build, BuildView>
	{
		/// <summary>
		/// Returns the first model whose Generated text equals the Potion heal type name, skipping
		/// null entries, or null when no model matches.
		/// </summary>
		public Build OnePotion {
			get {
				var list = models.FindAll(build => build != null && build.Generated == BuffHelper.HealType.Potion.ToString());

				if (list != null && list.Count > 0)
					return list[0];

				return null;
			}
		}

		[SerializeField]
		protected Canvas resourcesCanvas;

		[SerializeField]
		protected BuildHandleView handleView;

		[SerializeField]
		protected ResourceListView resources;

		[SerializeField]
		protected RectTransform listTransform;

		[SerializeField]
		protected RectTransform selector;

		[SerializeField]
		protected RectMask2D mask;

		[SerializeField]
		public RectTransform topBar;

		public BasicTagManager<BuildView> tagManager;

		private const int hiddenOffset = -10;
		private const int bottomOffset = 27;
		/// <summary>
		/// topOffset is the top bar's anchored y after closing; OpenDialAnimation moves the bar to
		/// 40 instead.
		/// </summary>
		private const int topOffset = 0;
        
                [Header("Categories")]
		[SerializeField]
		protected BuildCategoryView buildingsCategory;
		[SerializeField]
		protected BuildCategoryView itemsCategory;
		[SerializeField]
		protected BuildCategoryView huntCategory;
		[SerializeField]
		protected BuildCategoryView pirateCategory;

		[SerializeField]
		protected ToggleGroup toggleGroup;

		/// <summary>
		/// Holds one pooled separator per category except the last in each tab's order, keyed by
		/// the category it follows.
		/// </summary>
		private Dictionary<BuildCategory, RectTransform> separators = new Dictionary<BuildCategory, RectTransform>();

		/// <summary>
		/// Gives each tab its display order of categories; a category's index here is the main term
		/// of the sort key in ProcessViews.
		/// </summary>
		private Dictionary<BuildCategoryView, List<BuildCategory>> order = new Dictionary<BuildCategoryView, List<BuildCategory>>();
		/// <summary>
		/// Maps each category to its tab; a view whose category is missing here gets no tab in
		/// Add(BuildView).
		/// </summary>
		private Dictionary<BuildCategory, BuildCategoryView> categoryToCategoryView = new Dictionary<BuildCategory, BuildCategoryView>();

		private Dictionary<BuildView, BuildCategoryView> viewToCategoryDictionary = new Dictionary<BuildView, BuildCategoryView>();
		/// <summary>
		/// A tab's list is removed once it is empty in Remove, and Add(BuildView) recreates it on
		/// demand.
		/// </summary>
		private Dictionary<BuildCategoryView, List<BuildView>> categoryToViewListDictionary = new Dictionary<BuildCategoryView, List<BuildView>>();


		[SerializeField]
		protected Camera buildCamera;

		[SerializeField]
		protected Camera guiCamera;

		public bool useCameraSwitching = false;

		[Header("SpecialFeatures")]
		[SerializeField]
		private PotionRefreshView potionRefresh;

		/// <summary>
		/// Extra list margins, set by OnScreenChanged to 23 and 7 when the screen settings report
		/// hasBang, and to 0 otherwise.
		/// </summary>
		private int extraHeightTop = 0;
		private int extraHeightBottom = 0;

		public override void Init()
		{
			base.Init();

			// Sets handleStartDistance and dialEndDistance from the current screen; the other
			// fixed distances are assigned below.
			OnScreenChanged(ScreenDetector.DeviceScreenSettings);

			handleEndDistance = -110;
			handleHiddenDistance = -110;

			dialStartDistance = -10;
			dialHiddenDistance = -10;

			durationDialShow = 0.75f;
			durationDialHide = 0.75f;

			List<BuildCategory> buildingOrder = new List<BuildCategory>
			{
				BuildCategory.Basic,
				BuildCategory.Advanced,
				BuildCategory.Utility,
				BuildCategory.Fun,
			};

			List<BuildCategory> deployingOrder = new List<BuildCategory>
			{
				BuildCategory.Ground,
				BuildCategory.Skill,
				BuildCategory.Buff,
				BuildCategory.Hunting,
				BuildCategory.Farming,
				BuildCategory.Fishing,
			};

			List<BuildCategory> huntCollectionOrder = new List<BuildCategory>
			{
				BuildCategory.HuntCila,
				BuildCategory.HuntAbuta,
				BuildCategory.HuntParanti,
			};

			List<BuildCategory> pirateCollectionOrder = new List<BuildCategory>
			{
				BuildCategory.PirateA,
				BuildCategory.PirateB,
				BuildCategory.PirateC,
			};

			// Dictionary.Add throws if Init runs twice, or if two tab fields or two orders share a
			// key.
			order.Add(buildingsCategory, buildingOrder);
			order.Add(itemsCategory, deployingOrder);
			order.Add(huntCategory, huntCollectionOrder);
			order.Add(pirateCategory, pirateCollectionOrder);

			foreach (var pair in order)
			{
				var numCategories = pair.Value.Count;

				for (var i = 0; i < numCategories; i++)
				{
					categoryToCategoryView.Add(pair.Value[i], pair.Key);

					// A tab with N categories gets N-1 separators, because they only go between
					// categories. For the building tab, Basic, Advanced and Utility each get one
					// and Fun gets none.
					if (i < numCategories - 1)
					{
						var separator = PoolManager.Pools["views"].Spawn("Separator", pair.Key.Content.transform).GetComponent<RectTransform>();
						// Separators start inactive; ProcessViews turns on only the ones it needs.
						separator.gameObject.SetActive(false);
						separators.Add(pair.Value[i], separator);
					}
				}
			}

			// The dial canvas stays hidden until OpenDialStart enables it.
			canvas.enabled = false;
		}

		public override void Refresh()
		{
			base.Refresh();

			// Checks activeSelf first so SetActive is only called when World.UseHeal has actually
			// changed.
			if (potionRefresh.gameObject.activeSelf != World.UseHeal)
			{
				potionRefresh.gameObject.SetActive(World.UseHeal);
			}

			Game.PartsView.Refresh();
		}

		protected override void ProcessViews()
		{
			base.ProcessViews();

			// Hides every separator first, so only separators between categories that are actually
			// present end up shown.
			foreach (var pair in separators)
			{
				pair.Value.gameObject.SetActive(false);
			}

			foreach (var pair in categoryToViewListDictionary)
			{
				var category = pair.Key;
				var categoryViewList = pair.Value;

				if (categoryViewList.Count == 0)
					continue;

				List<BuildCategory> categoryOrder = null;

				order.TryGetValue(category, out categoryOrder);

				// Sorts by category index times 10,000,000, plus model index, plus Tier.Order
				// times 10, plus Tier.Level times 100. For example, category index 1, model index
				// 5, Order 2 and Level 3 give 10,000,000 + 5 + 20 + 300 = 10,000,325. Within a
				// category the terms are summed, so Level 1 Order 0 and Level 0 Order 10 both add
				// 100.
				categoryViewList.Sort((A, B) =>
					{
						var AOrder = categoryOrder.IndexOf(A.Model.Tier.Category) * 10000000;
						var BOrder = categoryOrder.IndexOf(B.Model.Tier.Category) * 10000000;

						AOrder += models.IndexOf(A.Model) + A.Model.Tier.Order * 10 + A.Model.Tier.Level * 100;
						BOrder += models.IndexOf(B.Model) + B.Model.Tier.Order * 10 + B.Model.Tier.Level * 100;

						if (AOrder < BOrder)
							return -1;
						else if (AOrder > BOrder)
							return 1;
						else
							return 0;
					});

				// The list is non-empty here because empty lists were skipped above.
				var currentView = categoryViewList[0];
				BuildCategory currentCategory;

				RectTransform separator = null;
				BuildCategory categoryNow = currentView.Model.Tier.Category;

				// Each later view is moved to the end of its parent in sorted order. When the
				// category changes, the previous category's separator goes to the end first, so it
				// lands between the two groups.
				for (var i = 1; i < categoryViewList.Count; i++)
				{
					currentView = categoryViewList[i];

					currentCategory = categoryNow;
					categoryNow = currentView.Model.Tier.Category;

					if (currentCategory != categoryNow && separators.TryGetValue(currentCategory, out separator))
					{
						separator.SetAsLastSibling();
						separator.gameObject.SetActive(true);
					}

					currentView.transform.SetAsLastSibling();
				}

			}
		}

		/// <summary>
		/// Only clears the IsNew flags; the tags themselves are removed on the next UpdateTags.
		/// </summary>
		public override void ClearTags()
		{
			for (int i = 0; i < viewList.Count; i++)
			{
				viewList[i].Model.IsNew = false;
			}
		}

		public override void UpdateTags()
		{
			base.UpdateTags();

			var hasNewViews = false;

			for (int i = 0; i < viewList.Count; i++)
			{
				if (viewList[i].Model.IsNew)
				{
					hasNewViews = true;
					break;
				}
			}

			// The handle gets a tag only while the dial is closed and some model is new; opening
			// the dial moves tagging onto the individual views.
			if (hasNewViews && !isDialOpen)
			{
				// The handle tag is keyed by null, which is why RemoveTag(null) below clears it.
				var handleTag = handleTagManager.AddTag(TagType.Normal, null, handleTransform);
				handleTag.Orientation = Type;
				handleTag.SetPadding(5, 15);
				handleTag.Animate = true;
			}
			else
			{
				handleTagManager.RemoveTag(null);
			}

			for (int i = 0; i < viewList.Count; i++)
			{
				// A view gets a tag only while the dial is open and its model is new; every other
				// view's tag is removed.
				if (viewList[i].Model.IsNew && isDialOpen)
				{
					if (viewList[i].TagContainer != null)
					{
						var tag = groupTagManager.AddTag(TagType.Normal, viewList[i], viewList[i].TagContainer);

						if (tag != null)
						{
							tag.Orientation = Type;

							tag.SetOffset(new Vector2(0, 0));
							tag.SetPadding(12, 17);
							tag.Animate = true;
						}
					}
				}
				else
				{
					groupTagManager.RemoveTag(viewList[i]);
				}
			}
		}

		public override void Reload()
		{
			models = BuildManager.Instance.Models;

			// When the manager has no models, returns before base.Reload, so the existing views
			// are left untouched.
			if (models == null)
				return;

			base.Reload();
		}

		protected override void ProcessModels()
		{
			// Generate works from the models loaded last time; Reload then fetches the manager's
			// current list.
			Generate();

			Reload();
		}

		/// <summary>
		/// Counts existing generated builds: "pearl" ones go in one list and every other non-null
		/// Generated value goes in the other. Pearls are topped up to three, each new one raising
		/// World.PearlLevel, which is capped at 100. For example, one pearl at level 40 produces
		/// levels 41 and 42. Then each heal type that has no build yet gets one potion build.
		/// </summary>
		void Generate()
		{
			if (!World.UsePearls && !World.UseHeal)
				return;
			
			if (models == null)
				return;

			// pearl
			List<Build> pearlList = new List<Build>();

			// potion
			List<Build> healModel = new List<Build>();

			foreach (var item in models)
			{
				if (item.Generated == null)
					continue;

				if (item.Generated == "pearl")
				{
					pearlList.Add(item);
				}
				else
				{
					healModel.Add(item);
				}
			}

			int totalNum = 3;

			if (World.UsePearls)
			{				
				if (totalNum > pearlList.Count)
				{
					int difNum = totalNum - pearlList.Count;

					// Runs difNum times; after the level reaches 100 the remaining passes generate
					// nothing.
					while (difNum-- > 0)
					{
						if (World.PearlLevel < 100)
						{
							World.PearlLevel++;

							BuffHelper.GeneratePearlBuilding(World.PearlLevel);
						}
					}
				}

			}

			List<BuffHelper.HealType> list = new List<BuffHelper.HealType>() {
				BuffHelper.HealType.Potion,
				BuffHelper.HealType.PotionThree,
				BuffHelper.HealType.PotionFive
			};

			if (World.UseHeal)
			{				
				foreach (var type in list)
				{
					var findItem = healModel.Find(obj => obj.Generated == type.ToString());

					if (findItem != null)
						continue;

					BuffHelper.GeneratePotionBuilding(type);
				}	
			}
		}


		protected override void Awake()
		{
			// Subscribes before base.Awake; the fields below are also assigned before base.Awake
			// runs.
			ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);

			zt = handleView;
			dialView = this;
			rectTransform = GetComponent<RectTransform>();
			tagManager = new BasicTagManager<BuildView>();

			base.Awake();
		}

		void OnScreenChanged(DeviceScreenSettings screenSettings)
		{
			if (screenSettings.hasBang)
			{
				extraHeightTop = 23;
				extraHeightBottom = 7;
				handleStartDistance = 34f;
			}
			else
			{
				handleStartDistance = 28f;
				extraHeightTop = 0;
				extraHeightBottom = 0;
			}

			// Shrinks the list's height by the top and bottom margins, for example by 30 when
			// hasBang is set.
			listTransform.sizeDelta = new Vector2(0, -extraHeightTop - extraHeightBottom);
			// Places the list below its anchor by its full height plus the bottom margin.
			listTransform.anchoredPosition = new Vector2(0, -listTransform.rect.height - extraHeightBottom);
			// OpenDialAnimation moves the dial to this y, which equals the list height.
			dialEndDistance = listTransform.rect.height;
		}

		protected override bool VisibiltyChecker(Build model)
		{
			// The && binds first, so this reads (not sealed and creatable) or the base rule.
			return !model.IsSealed() && CreationChecker(model) || base.VisibiltyChecker(model);
		}

		protected override bool CreationChecker(Build model)
		{
			// A build whose amount is full never gets a view created for it.
			if (model.Amount.IsFull())
				return false;

			return base.CreationChecker(model);
		}

		public override void Add(Build model)
		{
			if (!modelToViewDictionary.ContainsKey(model))
			{
				BuildView view = null;
				// PirateC and HuntParanti models use collection prefabs; every other category uses
				// the plain BuildView prefab.
				switch (model.Tier.Category)
				{
					case BuildCategory.PirateC:
						view = PoolManager.Pools["views"].Spawn("PirateCollectionView", containerTransform).GetComponent<PirateCollectionView>();
						break;
					case BuildCategory.HuntParanti:
						view = PoolManager.Pools["views"].Spawn("CollectionView", containerTransform).GetComponent<CollectionView>();
						break;
					default:
						view = PoolManager.Pools["views"].Spawn("BuildView", containerTransform).GetComponent<BuildView>();
						break;
				}

				// The view starts active only if it passes VisibiltyChecker. It is only registered
				// by model here; Add(BuildView) files it into a tab.
				view.gameObject.SetActive(VisibiltyChecker(model));
				view.Init();
				view.Model = model;

				view.transform.localScale = Vector2.one;

				modelToViewDictionary.Add(model, view);
			}
		}

		public override void Add(BuildView view)
		{
			// Duplicate views are ignored.
			if (viewList.Contains(view))
				return;

			viewList.Add(view);

			BuildCategoryView categoryView = null;

			// A view whose category has no tab stays in viewList but keeps its current parent.
			if (categoryToCategoryView.TryGetValue(view.Model.Tier.Category, out categoryView))
			{
				view.transform.SetParent(categoryView.Content, false);
				// Activates the view whenever it is filed into a tab, whatever VisibiltyChecker
				// returned in Add(Build).
				view.gameObject.SetActive(true);

				if (!viewToCategoryDictionary.ContainsKey(view))
				{
					viewToCategoryDictionary.Add(view, categoryView);
				}

				List<BuildView> categoryViewList = null;

				if (!categoryToViewListDictionary.TryGetValue(categoryView, out categoryViewList))
				{
					categoryViewList = new List<BuildView>();
					categoryToViewListDictionary.Add(categoryView, categoryViewList);
				}

				if (!categoryViewList.Contains(view))
				{
					categoryViewList.Add(view);
				}
			}
		}

		public override void Remove(BuildView view)
		{
			if (!viewList.Contains(view))
				return;

			// Deactivates the view and unfiles it from its tab.
			view.gameObject.SetActive(false);

			viewList.Remove(view);

			BuildCategoryView categoryView = null;

			if (viewToCategoryDictionary.TryGetValue(view, out categoryView))
			{
				List<BuildView> categoryViewList = null;

				if (categoryToViewListDictionary.TryGetValue(categoryView, out categoryViewList))
				{
					categoryViewList.Remove(view);

					if (categoryViewList.Count == 0)
					{
						categoryToViewListDictionary.Remove(categoryView);
					}
				}

				viewToCategoryDictionary.Remove(view);
			}
		}

		protected override void AutoSelect()
		{
			// The local currentModel is the saved choice, while this.currentModel is the live
			// selection. The saved choice is dropped when there are no views or its amount is
			// full.
			var currentModel = LoadCurrent();

			if (currentModel != null)
			{
				if (viewList.Count == 0 || currentModel.Amount.IsFull())
				{
					currentModel = null;
					SaveCurrent(currentModel);
				}
			}
			if (currentModel == null && viewList.Count > 0)
			{
				List<BuildView> viewListFiltered = null;

				// Prefers a view matching the live selection's category and Generated value,
				// excluding the two collection ids and builds with a gem cost; otherwise selects
				// the first view.
				if (this.currentModel != null)
				{
					viewListFiltered = viewList.FindAll(
						x => 
						x.Model.Tier.Category == this.currentModel.Tier.Category &&
						x.Model.Generated == this.currentModel.Generated &&
						x.Model.Id != "build_collection" &&
						x.Model.Id != "build_flag_collection" &&
						!x.Model.ContainsGemCost());
				}

				if (viewListFiltered != null && viewListFiltered.Count > 0)
				{
					Select(viewListFiltered[0].Model);
				}
				else
				{
					Select(viewList[0].Model);
				}
			}
			else if (currentModel != null && currentModel == this.currentModel)
			{

			}
			else if (currentModel != null && currentModel != this.currentModel && viewList.Count > 0)
			{
				// Restores the saved choice when it differs from the live selection.
				Select(currentModel);
			}
		}

		protected override IEnumerator OpenHandleAnimation()
		{
			handleTransform.DOKill();
			handleTransform.DOAnchorPos(new Vector2(0, handleStartDistance), durationHandleShow).SetEase(Ease.OutBack);

			// Waits for the tween to finish before the base step runs.
			yield return new WaitForSeconds(durationHandleShow);

			yield return StartCoroutine(base.OpenHandleAnimation());
		}

		protected override IEnumerator CloseEmptyAnimation()
		{
			if (HandleView.EmptyHandle != null)
			{
				HandleView.EmptyHandle.rectTransform.DOKill();
				HandleView.EmptyHandle.rectTransform.DOAnchorPos(new Vector2(0, handleHiddenDistance), durationHandleHide).SetEase(Ease.OutQuart);
			}

			yield return new WaitForSeconds(durationHandleShow);

			// Deactivates the empty handle only after the wait, so the hide tween stays visible.
			if (HandleView.EmptyHandle != null && HandleView.EmptyHandle.gameObject.activeSelf)
			{
				HandleView.EmptyHandle.gameObject.SetActive(false);
			}

			yield return StartCoroutine(base.CloseEmptyAnimation());
		}

		protected override IEnumerator CloseHandleAnimation()
		{
			handleTransform.DOKill();
			// Moves the handle to the hidden position, then waits for the hide tween before the
			// base step.
			handleTransform.DOAnchorPos(new Vector2(0, handleHiddenDistance), durationHandleHide).SetEase(Ease.OutQuart);

			yield return new WaitForSeconds(durationHandleHide);
			yield return StartCoroutine(base.CloseHandleAnimation());
		}

		protected override IEnumerator OpenEmptyAnimation()
		{
			if (HandleView.EmptyHandle != null)
			{
				// Activates the empty handle before tweening it back in.
				if (!HandleView.EmptyHandle.gameObject.activeSelf)
					HandleView.EmptyHandle.gameObject.SetActive(true);

				HandleView.EmptyHandle.rectTransform.DOKill();
				HandleView.EmptyHandle.rectTransform.DOAnchorPos(new Vector2(0, handleStartDistance), durationHandleShow).SetEase(Ease.OutBack);
			}
			yield return StartCoroutine(base.OpenEmptyAnimation());
		}



		protected override IEnumerator CloseDialStart()
		{
			// Switches back to the GUI camera and clears CurrentCamera before the dial slides
			// away.
			buildCamera.enabled = false;
			guiCamera.enabled = true;
			handleCanvas.worldCamera = guiCamera;
			Game.Instance.CurrentCamera = null;

			yield return StartCoroutine(base.CloseDialStart());
		}

		protected override IEnumerator CloseDialAnimation()
		{
			handleTransform.DOKill();
			handleTransform.DOAnchorPos(new Vector2(0, handleStartDistance), durationDialHide).SetEase(Ease.InOutBack);

			rectTransform.DOKill();
			rectTransform.DOAnchorPos(new Vector2(0, dialStartDistance), durationDialHide).SetEase(Ease.InOutBack);

			topBar.DOKill();
			// Moves the top bar back to topOffset after a 0.1 s delay.
			topBar.DOAnchorPos(new Vector2(0f, topOffset), 0.1f).SetEase(Ease.InOutSine).SetDelay(0.1f);
			yield return new WaitForSeconds(durationDialHide);
			yield return StartCoroutine(base.CloseDialAnimation());
		}

		protected override IEnumerator CloseDialEnd()
		{
			canvas.enabled = false;
			// Restores the low sorting orders; the resources canvas stays one above the dial
			// canvas whether the dial is open or closed.
			resourcesCanvas.sortingOrder = 2;
			canvas.sortingOrder = 1;
			guiCamera.enabled = true;
			Game.Instance.CurrentCamera = null;

			yield return StartCoroutine(base.CloseDialEnd());
		}

		protected override IEnumerator OpenDialStart()
		{
			canvas.enabled = true;
			// Raises both canvases, keeping resources above the dial.
			resourcesCanvas.sortingOrder = 105;
			canvas.sortingOrder = 104;
			buildCamera.enabled = true;
			handleCanvas.worldCamera = buildCamera;
			Game.Instance.CurrentCamera = null;	
			// Toggles the scaler off and on and forces a canvas update, so scaling and layout are
			// recalculated before the dial animates.
			canvasScaler.enabled = false;
			canvasScaler.enabled = true;
			Canvas.ForceUpdateCanvases();

			yield return StartCoroutine(base.OpenDialStart());
		}

		protected override IEnumerator OpenDialAnimation()
		{
			rectTransform.DOKill();
			rectTransform.DOAnchorPos(new Vector2(0, dialEndDistance), durationDialShow).SetEase(Ease.InOutBack);
			handleTransform.DOKill();
			handleTransform.DOAnchorPos(new Vector2(0, handleEndDistance), durationDialShow).SetEase(Ease.InOutBack);

			topBar.DOKill();
			// Delays the top bar move to the last 0.1 s of the show.
			topBar.DOAnchorPos(new Vector2(0f, 40f), 0.1f).SetEase(Ease.InOutSine).SetDelay(durationDialShow - 0.1f);
			yield return new WaitForSeconds(durationDialShow);
			yield return StartCoroutine(base.OpenDialAnimation());
		}

		protected override IEnumerator OpenDialEnd()
		{
			if (useCameraSwitching)
			{

			}

			// CurrentCamera becomes buildCamera only once opening has finished; the start and
			// close steps set it to null.
			Game.Instance.CurrentCamera = buildCamera;
			yield return StartCoroutine(base.OpenDialEnd());
		}

		protected override void OnHandleDown(PointerEventData data)
		{
			// Ignores the handle while the explore, forage or labor view is open, or while the
			// tutorial disallows "build".
			if (Game.ExploreView.IsOpen || Game.ForageView.IsOpen || Game.LaborView.IsOpen)
			{
				return;
			}

			if (!Game.Instance.TutorialCanOpen("build"))
			{
				return;
			}

			base.OnHandleDown(data);

			Refresh();
		}

		/// <summary>
		/// For example, preDelay 0.5, postDelay 1, burnDuration 0.8 and useDurationInDelay true:
		/// wait 0.5, spawn the burn effect, then wait 1.8, 2.3 s in all. The effect drifts down 50
		/// units over burnDuration minus 0.01.
		/// </summary>
		public IEnumerator BurnDelay(float preDelay, float postDelay, float burnDuration, bool useDurationInDelay = false)
		{

			yield return new WaitForSeconds(preDelay);

			if (useDurationInDelay)
			{
				postDelay += burnDuration;
			}

			var burnItemView = EffectsView.Burn(handleCanvas, handleTransform);
			burnItemView.transform.DOBlendableMoveBy(new Vector2(0, -50), burnDuration - 0.01f).SetEase(Ease.InQuad);
			StartCoroutine(burnItemView.BurnDelay(burnDuration));

			yield return new WaitForSeconds(postDelay);
		} 

		public override IEnumerator CloseHandleForBurn(float preDelay, float postDelay) 
		{
			// Snaps the handle to hidden with no tween and resets the handle and empty flags, so
			// no pending open or close is carried on.
			handleTransform.anchoredPosition = new Vector2(0, handleHiddenDistance);

			isHandleClosed = true;
			isHandleOpen = false;
			tryToOpenHandle = false;
			tryToCloseHandle = false;

			isEmptyClosed = true;
			isEmptyOpen = false;
			tryToOpenEmpty = false;
			tryToCloseEmpty = false;

			yield return new WaitForSeconds(preDelay + postDelay);
		}


		public override void Select(BuildView view)
		{
			base.Select(view);
		}

		public override void Select()
		{
			base.Select();
		}

		public override void Focus(Build model)
		{
			if (model == null)
				return;

			base.Focus(model);

			BuildView view = null;
			modelToViewDictionary.TryGetValue(model, out view);

			if (view == null)
				return;

			BuildCategoryView categoryView;

			viewToCategoryDictionary.TryGetValue(view, out categoryView);

			if (categoryView == null)
				return;

			// Switches to the view's tab only while the list is visible.
			if (!categoryView.Tab.Toggle.isOn && listTransform.gameObject.activeSelf)
			{
				categoryView.Tab.Toggle.isOn = true;
			}

			var yPos = 0f;

			// Scrolls only when the content is taller than the viewport. For example, with a
			// viewport of 400 and a view at y -900 with height 100: yPos = -200 + 900 + 50 = 750,
			// clamped to the range from 0 to the content height.
			if (categoryView.scrollRect.content.rect.height > categoryView.scrollRect.viewport.rect.height)
			{
				var halfViewportHeight = categoryView.scrollRect.viewport.rect.height * 0.5f;

				yPos -= halfViewportHeight;
				yPos -= (view.transform as RectTransform).anchoredPosition.y;
				yPos += (view.transform as RectTransform).rect.height * 0.5f;
				yPos = Mathf.Clamp(yPos, 0, categoryView.scrollRect.content.rect.height);

				var pos = new Vector2(categoryView.scrollRect.content.anchoredPosition.x, yPos);

				// Moves the content only when the jump exceeds half the viewport height, 200 in
				// the example above.
				if (Vector2.Distance(categoryView.scrollRect.content.anchoredPosition, pos) > halfViewportHeight)
				{
					categoryView.scrollRect.content.anchoredPosition = pos;
				}
			}
		}

		public override void Focus(BuildView view)
		{
			base.Focus(view);
			// Scrolls to whatever currentModel holds once base.Focus has returned.
			Focus(currentModel);
		}
         
		protected override void Tick() {
			base.Tick();
		}
	}
}
