/*
 * Changes item stock and settles costs recorded as ItemAmount progress. Item.Change routes a
 * Change through Amount.Change, then fires achievement and analytics events and refreshes the
 * resource views. Costs are modifiers whose Current is the negative outstanding amount. Pay uses
 * one to charge the shop and then fills the ItemAmount by the inverse of that cost.
 */
using System.Collections.Generic;
using System.Linq;


using UnityEngine;

using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic {
	public static class ItemExtension {

		public static void ShowInfo(this Item item) {
			if (item is Part) {
				(item as Part).ShowInfo();
			}
		}

		public static void ShowInfo(this Part part) {
			Game.PopupView.CreatePartPopup(part);
		}

		public static Change Change(this ItemAmount itemAmount, ItemAmountModifier modifier) {
			return itemAmount.Change(modifier.Add(itemAmount));
		}
			
		/// <summary>
		/// Sets Max to change.max outright rather than adding it. The analytics event is sent only
		/// for a positive cap.
		/// </summary>
		public static Change SetCap(this Item item, Change change, string context = null) {
			bool sendCapEvent = change.max > 0;
			item.Amount.Max = change.max;

			if (sendCapEvent) {
				Dictionary<string, object> properties = new Dictionary<string, object> ();
				properties.Add ("amount", Mathf.RoundToInt(item.Amount.Max));
				AnalyticsManager.SendEvent ("resource_cap_change", properties);
			}

			if (Game.IsReady) {
				Game.ResourcesView.Refresh();
			}

			return change;
		}

		public static Change Change(this Item item, Change change, ResourceChangeType type, string context = null, string contextId = null) {
			if (item is Part) {
				AchievementManager.TriggerEvent (EventTrigger.FIND_PART, item.Group, 1f, true);
			}

			// Achievements receive the requested amount before clamping. The analytics amount is
			// also captured first, because Amount.Change rewrites change.current.
			if (item is Resource && change.current > 0) {
				AchievementManager.TriggerEvent (EventTrigger.COLLECT, item.Id, change.current, true);
			}

			int amount = (int)Mathf.Abs (change.current);

			bool sendCapEvent = change.max > 0;
			change = item.Amount.Change(change);

			if (sendCapEvent) {
				Dictionary<string, object> properties = new Dictionary<string, object> ();
				properties.Add ("amount", Mathf.RoundToInt(item.Amount.Max));
				AnalyticsManager.SendEvent ("resource_cap_change", properties);
			}

			string gemId = "resource_gem";

			switch (type) {
				case ResourceChangeType.Cost:
					if (item.Id == gemId) {
						// Gem spending needs a context, so missing values default to "Gameplay".
						context = context ?? "Gameplay";
						contextId = contextId ?? "Gameplay";
						AnalyticsManager.GemsSpent (context, contextId, amount);
					} else {
						AnalyticsManager.ResourceSpent (item.Id, amount);
					}
					break;
				case ResourceChangeType.Gain:
					AnalyticsManager.ResourceEarned(item.Id, amount);
					if (item.Id == gemId) {
						AnalyticsManager.EconomyTransaction("Award during game", $"{amount} {item.Id}", amount, string.IsNullOrEmpty(contextId) ? "Gameplay" : contextId);
					}
					break;
				case ResourceChangeType.Buy:
					AnalyticsManager.ResourceBought(item.Id, amount);
					break;
			}

			// The first positive stock unseals the item.
			if (item.Amount.Current > 0 && item.IsSealed()) {
				item.Unlock ();
				Game.ResourcesView.Refresh();
			}

			if (Game.IsReady) {
				Resource resource = item as Resource;
				if (resource != null) {
					ResourceView view = Game.ResourcesView.Get(resource);
					if (view != null) {
						view.Refresh();
					}
				}
			}

			return change;
		}

		/// <summary>
		/// Returns false when already full. Otherwise it charges the shop and then adds the inverse
		/// of the negative cost, so Current 30 and Max 100 charge 70 and raise Current by 70.
		/// </summary>
		public static bool Pay(this ItemAmount itemAmount, string context = null, string contextId = null) {
			bool paymentPossible = true;
			if (itemAmount.IsPayed()) {
				return false;
			}

			ItemModifier modifier = itemAmount.GetCostModifier();

			if (ShopManager.instance.CanPay(modifier)) {
				ShopManager.instance.TryToPay(modifier, context, contextId);
				itemAmount.Change(modifier.Remove());
			}

			return paymentPossible;
		}

		/// <summary>
		/// Stock plus the negative cost: a cost of -70 with 50 in stock gives -20, the shortfall.
		/// </summary>
		public static ItemModifier Missing (this ItemModifier modifier) {
			ItemModifier missingCost = new ItemModifier ();
			missingCost.Item = modifier.Item;
			missingCost.Current = missingCost.Item.Amount.Current + modifier.Current;
			return missingCost;
		}

		/// <summary>
		/// Outstanding amount minus stock, floored at 0 and negated. With Max 100, Current 30 and
		/// stock 50, this gives -(70 − 50) = -20.
		/// </summary>
		public static ItemModifier GetMissingCostModifier(this ItemAmount itemAmount) {
			ItemModifier cost = new ItemModifier();
			cost.Item = itemAmount.Item;

			float max = itemAmount.Max - itemAmount.Current;
			float current = itemAmount.Item.Amount.Current;
			float cost_delta = max - current;
			cost_delta= Mathf.Max(cost_delta,0f);

			cost.Current = -cost_delta;
			return cost;
		}

		public static ItemModifier GetCostModifier(this ItemAmount itemAmount) {
			ItemModifier cost = new ItemModifier();
			cost.Item = itemAmount.Item;
			cost.Current = itemAmount.Current - itemAmount.Max;
			return cost;
		}

		/// <summary>
		/// Bypasses Amount.Change, so Sequence is not bumped and the Unlimited flag is ignored.
		/// ChangeToEmpty sets 0 even when Min is not 0.
		/// </summary>
		public static void ChangeToFull(this Amount amount) {
			amount.RawCurrent = amount.Max;
		}

		public static void ChangeToEmpty(this Amount amount) {
			amount.RawCurrent = 0;
		}

		public static bool IsPayed(this ItemAmount itemAmount) {
			bool payed = true;

			payed = itemAmount.IsFull();

			return payed;
		}

		public static bool CanPay(this ItemAmount itemAmount) {
			bool payed = true;

			if (itemAmount == null) return false;
			if (itemAmount.Item == null) return false;

			// Swaps in the item registered under the same Id, so the stock check reads its Amount,
			// and the ItemAmount keeps that swapped reference afterwards.
			itemAmount.Item = Collection.GetObject<Item>(itemAmount.Item.Id);

			float max = itemAmount.Max - itemAmount.Current;
			float current = itemAmount.Item.Amount.Current;

			// Payable when the outstanding amount (Max − Current) does not exceed current stock.
			if (max > current) {
				payed = false;
			}

			return payed;
		}
			
	}
}
