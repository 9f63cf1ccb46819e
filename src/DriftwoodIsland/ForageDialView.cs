/*
 * Runs the horizontal forage dial. It turns Forage models into pooled views and folds every
 * potion-type forage into one shared stackable view. It orders the visible views by item kind, and
 * gates opening and dragging on other open views and the tutorial. Add(Forage) and Remove(Forage)
 * handle spawning and the model-to-view map, while Add(ForageView) and Remove(ForageView) handle
 * what sits in viewList. The stackable view takes part in both, so its potion count decides when
 * it is listed, hidden or despawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class ForageDialView : HorizontalDialView<Forage, ForageView>
	{
		[SerializeField]
		protected ForageHandleView handleView;

		/// <summary>
		/// Shared view for all potion-type forage models; it is null until the first potion is
		/// added and is set back to null once its last potion is removed.
		/// </summary>
		StackableForageView stackablePotions;
		protected BasicTagManager<ForageView> tagManager = new BasicTagManager<ForageView>();
		protected BasicTagManager<ForageView> holderTagManager = new BasicTagManager<ForageView>();

		public bool CanHeal {
			get { return Collection.World.UseHeal; }
		}

		public int PotionCount {
			get { return stackablePotions == null ? 0 : stackablePotions.Count; }
		}

		public Forage CurrentPotion {
			get { return stackablePotions == null ? null : stackablePotions.Model; }
		}

		public override void Init()
		{
			base.Init();
			handleStartDistance = 2f;
			handleEndDistance = 8f;
			handleHiddenDistance = 100f;
			dialStartDistance = -2f;
			dialEndDistance = 130f;
			dialHiddenDistance = 130f;
		}

		void OnBackButtonClick ()
		{
			if (IsOpen)
			{
				Close();
			}
		}

		protected override void ProcessViews()
		{
			if (viewList == null || viewList.Count == 0)
			{
				return;
			}
			// Sorts by descending rank: one specific id at 1000, the stackable potions at 100,
			// generated mats at 5 (pearl at 4), then Buff 3, Tool 2, Hat 1, anything else 0. The
			// stackable check comes first so its rank never depends on whichever potion it
			// currently shows. OrderByDescending is stable, so views with equal ranks keep their
			// previous order.
			viewList = viewList.OrderByDescending(view =>
			{
				if (view == stackablePotions)
				{
					return 100;
				}
				Item item = null;
				if (view.Model.Id == "forage_adams_medicine")
				{
					return 1000;
				}
				if (view.Model.ItemAmount != null)
				{
					item = view.Model.ItemAmount.Item;
				}
				if (item == null)
				{
					return 0;
				}
				if (!String.IsNullOrEmpty(item.Generated))
				{
					// first any generated crafting mats
					return item.Generated == "pearl" ? 4 : 5;
				}
				if (item is Buff)
				{
					return 3;
				}
				if (item is Tool)
				{
					return 2;
				}
				if (item is Hat)
				{
					return 1;
				}
				return 0;
			}).ToList();
			// Sibling indices start at 4, so three sorted views end up at indices 4, 5 and 6.
			int finalSortPos = 4;
			for (int i = 0; i < viewList.Count; i++)
			{
				ForageView view = viewList[i];
				view.transform.SetSiblingIndex(i + finalSortPos);
			}
		}

		protected override void OnContainerStartDrag(PointerEventData data)
		{
			if (Game.Instance.TutorialMustSelectInGroup("forage"))
			{
				return;
			}
			base.OnContainerStartDrag(data);
		}

		/// <summary>
		/// A forage gets a view only when it is unlocked and either it has consumables with a
		/// non-empty item amount, or it has none and its amount is not yet full.
		/// </summary>
		protected override bool CreationChecker(Forage model)
		{
			if (!model.IsLocked())
			{
				if (model.HasConsumables())
				{
					if (!model.ItemAmount.IsEmpty())
					{
						return true;
					}
				}
				else
				{
					if (!model.Amount.IsFull())
					{
						return true;
					}
				}
			}
			return false;
		}

		protected override bool VisibiltyChecker(Forage model)
		{
			return CreationChecker(model);
		}

		public override void Add(Forage model)
		{
			if (!modelToViewDictionary.ContainsKey(model))
			{
				// potion type forage locations get added to stackable forage view
				if (model.Generated == BuffHelper.HealType.Potion.ToString())
				{
					if (stackablePotions == null)
					{
						stackablePotions = PoolManager.Pools["views"].Spawn("StackableForageView", containerTransform).GetComponent<StackableForageView>();
						stackablePotions.gameObject.SetActive(true);
						stackablePotions.Init();
					}
					modelToViewDictionary.Add(model, stackablePotions);
					stackablePotions.Add(model);
				}
				else
				{
					ForageView view = PoolManager.Pools["views"].Spawn(groupViewName, containerTransform).GetComponent<ForageView>();
					view.gameObject.SetActive(true);
					view.Init();
					view.Model = model;
					modelToViewDictionary.Add(model, view);
				}
			}
		}

		public override void Add(ForageView view)
		{
			if (viewList.Contains(view))
			{
				return;
			}

			// An empty stackable view is never listed.
			if (view == stackablePotions && stackablePotions.Count == 0)
			{
				return;
			}

			view.transform.SetParent(containerTransform, false);
			if (!view.gameObject.activeSelf)
			{
				view.gameObject.SetActive(true);
			}
			viewList.Add(view);
			view.Refresh();
		}

		public override void Remove(ForageView view)
		{
			if (!viewList.Contains(view))
			{
				return;
			}

			// The stackable view stays listed while more than one potion is still in it.
			if (view == stackablePotions && stackablePotions.Count > 1)
			{
				return;
			}

			if (view.gameObject.activeSelf)
			{
				view.gameObject.SetActive(false);
			}
			viewList.Remove(view);
		}

		public override void Remove(Forage model)
		{
			ForageView view = null;
			if (modelToViewDictionary.TryGetValue(model, out view))
			{
				// regular handling
				if (view != stackablePotions)
				{
					view.Clear();
					PoolManager.Pools["views"].Despawn(view.transform);
					modelToViewDictionary.Remove(model);
				}
				// stackable potion views have to be handled differently
				else
				{
					// if its the stackable, we remove the model from that
					stackablePotions.Remove(model);
					modelToViewDictionary.Remove(model);

					// if it becomes empty completely, we despawn it as well
					if (stackablePotions != null && stackablePotions.Count == 0)
					{
						view.Clear();
						PoolManager.Pools["views"].Despawn(view.transform);
						stackablePotions = null;
					}
				}
			}
		}

		/// <summary>
		/// References are assigned before base.Awake() is called, so they are already in place
		/// while the base Awake runs.
		/// </summary>
		protected override void Awake()
		{
			zt = this.handleView;
			dialView = this;

			scrollRect = this.scrollTransform.GetComponent<ScrollRect>();

			base.Awake();
		}

		protected override void OnHandleDown(PointerEventData data)
		{
			if (Game.ExploreView.IsOpen || Game.LaborView.IsOpen || Game.BuildView.IsOpen)
			{
				return;
			}
			if (!Game.Instance.TutorialCanOpen("forage"))
			{
				return;
			}
			base.OnHandleDown(data);
		}

		/// <summary>
		/// Waits preDelay, then spawns the burn effect on the handle and lets it drift 40 units up
		/// over burnDuration, then waits postDelay. With useDurationInDelay, the burn time is added
		/// to the last wait: preDelay 0.5, postDelay 1 and burnDuration 2 give waits of 0.5 and 3
		/// seconds.
		/// </summary>
		public IEnumerator BurnDelay(float preDelay, float postDelay, float burnDuration, bool useDurationInDelay = false)
		{
			yield return new WaitForSeconds(preDelay);

			if (useDurationInDelay)
			{
				postDelay += burnDuration;
			}

			BurnItemView burnItemView = EffectsView.Burn(handleCanvas, handleTransform);

			StartCoroutine(burnItemView.BurnDelay(burnDuration));

			burnItemView.transform.DOBlendableMoveBy(new Vector2(0, 40), burnDuration - 0.01f).SetEase(Ease.InExpo);
			
			yield return new WaitForSeconds(postDelay);
		}

		public override IEnumerator CloseHandleForBurn(float preDelay, float postDelay)
		{
			// Snaps the handle to its hidden spot with no tween and resets every open/close flag,
			// then just waits out the combined delay.
			handleTransform.anchoredPosition = new Vector2(-handleHiddenDistance, 0);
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

		protected override IEnumerator OpenDialStart()
		{
			return base.OpenDialStart();
		}

		protected override IEnumerator CloseDialEnd()
		{
			return base.CloseDialEnd();
		}
	}
}
