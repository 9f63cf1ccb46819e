using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// The shop and the game's payments. Costs are item modifiers with a negative current: paying one takes that
	/// amount from the player's item, and nothing is taken when any cost of a payment is short. Gems buy resources
	/// at the conversion rates of GlobalSettings (RESOURCE_RANGE_n resources of the RESOURCE_FACTOR are worth
	/// GEM_RANGE_n gems), time (rush, heal) and the items that MissingManager finds missing. Shop items with a SKU
	/// are bought with real money through the store (PurchaseManager); the gain comes with OnPurchase when paid.
	/// </summary>
	public class ShopManager
	{
		/// <summary>One price to show: what is paid, its icon and its (negative) value.</summary>
		public class PriceTag
		{
			public Modifier mod;
			public Sprite icon;
			public float value;
		}

		public const string GEM_ID = "resource_gem";

		public static readonly ShopManager instance = new ShopManager();

		/// <summary>Sent after a shop item or a cost was paid and its gain given.</summary>
		public static ShopManagerEvent onBuy = new ShopManagerEvent();

		private List<ShopItem> shopItems = new List<ShopItem>();
		private readonly Dictionary<ShopItem, ShopCostGain> costGains = new Dictionary<ShopItem, ShopCostGain>();

		public List<ShopItem> ShopItems
		{
			get { return shopItems; }
		}

		private static Resource Gem
		{
			get { return Collection.GetObject<Resource>(GEM_ID); }
		}

		#region Shop items

		/// <summary>Reads the shop items of the cook book.</summary>
		public void Load()
		{
			costGains.Clear();
			shopItems = Collection.CookBook != null && Collection.CookBook.ShopItems != null ? Collection.GetShopItems() : new List<ShopItem>();
		}

		public ShopItem Get(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;

			return Collection.GetShopItem(id);
		}

		public ShopCostGain Get(ShopItem shopItem)
		{
			if (shopItem == null)
				return null;

			ShopCostGain costGain;
			if (!costGains.TryGetValue(shopItem, out costGain))
			{
				costGain = new ShopCostGain(shopItem, shopItem);
				costGains.Add(shopItem, costGain);
			}
			return costGain;
		}

		/// <summary>The shop item's price and gain that sells the given item, or null when the shop does not sell it.</summary>
		public ShopCostGain GetCostGainForObject(Base target)
		{
			if (target == null)
				return null;

			foreach (ShopItem shopItem in shopItems)
			{
				ShopCostGain costGain = Get(shopItem);
				if (costGain != null && costGain.gainId == target.Id && !costGain.HasSKU)
					return costGain;
			}
			return null;
		}

		#endregion

		#region Paying

		private static IEnumerable<ItemModifier> Costs(CostGain costGain)
		{
			if (costGain == null)
				return Enumerable.Empty<ItemModifier>();

			// a cost given as a share of its item (percentMax, percentCurrent) takes its current from the item now
			List<ItemModifier> costs = costGain.Modifiers.OfType<ItemModifier>().Where(x => x.Item != null).ToList();
			costs.ForEach(x => x.Add());
			return costs;
		}

		/// <summary>Whether the player's items cover all these changes, applied one after the other.</summary>
		private static bool Covers(IEnumerable<ItemModifier> modifiers)
		{
			Dictionary<Item, float> balance = new Dictionary<Item, float>();
			foreach (ItemModifier modifier in modifiers)
			{
				if (modifier == null || modifier.Item == null)
					continue;

				float current;
				if (!balance.TryGetValue(modifier.Item, out current))
					current = modifier.Item.Amount.Current;

				current += modifier.Current;
				if (current < 0f)
					return false;

				balance[modifier.Item] = current;
			}
			return true;
		}

		private static void Apply(IEnumerable<ItemModifier> modifiers, string context, string contextId)
		{
			foreach (ItemModifier modifier in modifiers.ToList())
			{
				if (modifier == null || modifier.Item == null || modifier.Current == 0f)
					continue;

				ResourceChangeType type = modifier.Current < 0f ? ResourceChangeType.Cost : ResourceChangeType.Buy;
				modifier.Item.Change(new Change { current = modifier.Current }, type, context, contextId);
			}
		}

		public bool CanPay(Modifier modifier)
		{
			ItemModifier itemModifier = modifier as ItemModifier;
			if (itemModifier == null)
				return modifier == null;

			return Covers(new[] { itemModifier });
		}

		public bool CanPay(CostGain costGain)
		{
			if (costGain == null)
				return true;

			if (costGain.HasSKU)
				return false;

			return Covers(Costs(costGain));
		}

		public bool CanPay(Queue<ItemModifier> purchaseQueue)
		{
			return purchaseQueue == null || Covers(purchaseQueue);
		}

		/// <summary>Takes the cost from the player's item; false and nothing taken when the item falls short.</summary>
		public bool TryToPay(Modifier modifier, string context = null, string contextId = null)
		{
			if (!CanPay(modifier))
				return false;

			ItemModifier itemModifier = modifier as ItemModifier;
			if (itemModifier != null)
				Apply(new[] { itemModifier }, context, contextId);

			return true;
		}

		/// <summary>
		/// Pays all costs of the cost gain (nothing when one falls short) and, for a shop item, gives what it sells.
		/// A shop item with a SKU goes to the store instead; it is only given when the store answers paid.
		/// </summary>
		public bool TryToPay(CostGain costGain, string context = null, string contextId = null)
		{
			if (costGain == null)
				return true;

			if (costGain.HasSKU)
				return GBusPurchase(costGain.sku);

			if (!CanPay(costGain))
				return false;

			Apply(Costs(costGain), context, contextId);

			ShopCostGain shopCostGain = costGain as ShopCostGain;
			if (shopCostGain != null)
				GiveGain(shopCostGain);

			onBuy.Invoke(costGain);
			return true;
		}

		/// <summary>Runs a purchase queue (gem payments and the items they buy); nothing happens when it can't be paid.</summary>
		public bool TryToPay(Queue<ItemModifier> purchaseQueue, string context = null, string contextId = null)
		{
			if (!CanPay(purchaseQueue))
				return false;

			if (purchaseQueue != null)
				Apply(purchaseQueue, context, contextId);

			return true;
		}

		private static void GiveGain(ShopCostGain shopCostGain)
		{
			if (shopCostGain.GainItemModifier != null && shopCostGain.GainItemModifier.Item != null)
			{
				shopCostGain.GainItemModifier.Item.Change(shopCostGain.GainItemModifier.Add(), ResourceChangeType.Buy, "Shop", shopCostGain.ShopItem != null ? shopCostGain.ShopItem.Id : null);
			}
			else if (shopCostGain.gainNode != null)
			{
				Gain.Parse(shopCostGain.gainNode.OuterXml, shopCostGain.origin);
			}
		}

		/// <summary>Makes the cost gain free (a story choice that must stay selectable).</summary>
		public void RemoveCost(CostGain costGain)
		{
			if (costGain == null)
				return;

			costGain.modifierDictionary.Clear();
			costGain.costNode = null;
			costGain.costId = null;
			costGain.costValue = null;
			costGain.sku = null;
		}

		/// <summary>Whether what the player lacks for the cost gain can be bought with gems.</summary>
		public bool CanBuy(CostGain costGain)
		{
			if (CanPay(costGain))
				return true;

			if (costGain == null || costGain.HasSKU)
				return false;

			return MissingManager.instance.Buy(costGain).canBuy;
		}

		#endregion

		#region Real money

		/// <summary>Buys a SKU with real money through the store; true only when the store answered paid.</summary>
		public bool GBusPurchase(string sku)
		{
			if (string.IsNullOrEmpty(sku))
				return false;

			BillingProduct product = BillingManager.instance.GetProductWithSku(sku);
			bool paid = false;

			PurchaseManager.Instance.CurrentPurchaseController.Purchase(sku, delegate (bool success)
			{
				paid = success;
				OnPurchase(success, product);
			});

			return paid;
		}

		/// <summary>The store's answer: a paid product gives the shop item of its SKU and the value pack of its SKU.</summary>
		public void OnPurchase(bool success, BillingProduct product)
		{
			if (product == null)
				return;

			if (success)
			{
				foreach (ShopItem shopItem in shopItems)
				{
					ShopCostGain costGain = Get(shopItem);
					if (costGain != null && costGain.sku == product.sku)
					{
						GiveGain(costGain);
						onBuy.Invoke(costGain);
						break;
					}
				}
			}

			ValuePackData valuePack = ValuePackManager.instance != null ? ValuePackManager.instance.GetValuePackBySku(product.sku) : null;
			if (valuePack != null)
				ValuePackManager.instance.OnPurchase(success, valuePack);
		}

		#endregion

		#region Prices

		public List<PriceTag> GetPriceTags(CostGain costGain)
		{
			return GetPriceTags(Costs(costGain).Cast<Modifier>().ToList());
		}

		public List<PriceTag> GetPriceTags(List<Modifier> modifiers)
		{
			List<PriceTag> tags = new List<PriceTag>();
			if (modifiers == null)
				return tags;

			foreach (Modifier modifier in modifiers)
			{
				ItemModifier itemModifier = modifier as ItemModifier;
				if (itemModifier == null || itemModifier.Item == null)
					continue;

				tags.Add(new PriceTag
				{
					mod = modifier,
					icon = Collection.GetIcon<Item>(itemModifier.Item),
					value = itemModifier.Current
				});
			}
			return tags;
		}

		/// <summary>How common a resource is (its RESOURCE_FACTOR in percent): food 1, coal 0.2 by default.</summary>
		public float GetResourceWeight(Resource resource)
		{
			return ResourceFactor(resource) / 100f;
		}

		private static float ResourceFactor(Resource resource)
		{
			if (resource == null)
				return 100f;

			GlobalSettings.Category category;
			switch (resource.Id)
			{
				case "resource_food": category = GlobalSettings.Category.RESOURCE_FACTOR_FOOD; break;
				case "resource_wood": category = GlobalSettings.Category.RESOURCE_FACTOR_WOOD; break;
				case "resource_rope": category = GlobalSettings.Category.RESOURCE_FACTOR_ROPE; break;
				case "resource_stone": category = GlobalSettings.Category.RESOURCE_FACTOR_STONE; break;
				case "resource_metal": category = GlobalSettings.Category.RESOURCE_FACTOR_METAL; break;
				case "resource_coal": category = GlobalSettings.Category.RESOURCE_FACTOR_COAL; break;
				default: return 100f;
			}
			return Mathf.Max(1, GlobalSettings.GetValue(category));
		}

		private static readonly GlobalSettings.Category[] resourceRanges =
		{
			GlobalSettings.Category.RESOURCE_RANGE_1, GlobalSettings.Category.RESOURCE_RANGE_2, GlobalSettings.Category.RESOURCE_RANGE_3,
			GlobalSettings.Category.RESOURCE_RANGE_4, GlobalSettings.Category.RESOURCE_RANGE_5, GlobalSettings.Category.RESOURCE_RANGE_6,
			GlobalSettings.Category.RESOURCE_RANGE_7
		};

		private static readonly GlobalSettings.Category[] gemRanges =
		{
			GlobalSettings.Category.GEM_RANGE_1, GlobalSettings.Category.GEM_RANGE_2, GlobalSettings.Category.GEM_RANGE_3,
			GlobalSettings.Category.GEM_RANGE_4, GlobalSettings.Category.GEM_RANGE_5, GlobalSettings.Category.GEM_RANGE_6,
			GlobalSettings.Category.GEM_RANGE_7
		};

		/// <summary>Piecewise linear map between two tables of GlobalSettings (extended past the last step).</summary>
		private static float Convert(float value, GlobalSettings.Category[] from, GlobalSettings.Category[] to)
		{
			if (value <= 0f)
				return 0f;

			for (int i = 1; i < from.Length; i++)
			{
				float x0 = GlobalSettings.GetValue(from[i - 1]);
				float x1 = GlobalSettings.GetValue(from[i]);
				if (value <= x1 || i == from.Length - 1)
				{
					float y0 = GlobalSettings.GetValue(to[i - 1]);
					float y1 = GlobalSettings.GetValue(to[i]);
					if (x1 <= x0)
						return y1;
					return y0 + (value - x0) * (y1 - y0) / (x1 - x0);
				}
			}
			return 0f;
		}

		/// <summary>The gems that an amount of a resource costs (a negative gem modifier).</summary>
		public ItemModifier CalculateCost(float amount, Resource resource)
		{
			if (resource != null && resource.Id == GEM_ID)
				return new ItemModifier { Item = Gem, Current = -Mathf.Ceil(Mathf.Abs(amount)) };

			float normalized = Mathf.Abs(amount) * 100f / ResourceFactor(resource);
			float gems = Mathf.Ceil(Convert(normalized, resourceRanges, gemRanges));
			if (amount != 0f)
				gems = Mathf.Max(1f, gems);

			return new ItemModifier { Item = Gem, Current = -gems };
		}

		public ItemModifier CalculateCost(ItemModifier gain)
		{
			if (gain == null)
				return new ItemModifier { Item = Gem, Current = 0f };

			return CalculateCost(gain.Current, gain.Item as Resource);
		}

		/// <summary>The amount of a resource that gems buy.</summary>
		public ItemModifier CalculateGain(float gems, Resource resource)
		{
			float normalized = Convert(Mathf.Abs(gems), gemRanges, resourceRanges);
			float amount = Mathf.Floor(normalized * ResourceFactor(resource) / 100f);
			return new ItemModifier { Item = resource, Current = amount };
		}

		/// <summary>A refill of the shop item's resource: the given part of its maximum.</summary>
		public ItemModifier CalculateRefill(ShopCostGain shopCostGain, float percent)
		{
			Resource resource = shopCostGain != null ? Collection.GetObject<Resource>(shopCostGain.gainId) : null;
			float amount = resource != null ? Mathf.Ceil(resource.Amount.Max * percent) : 0f;
			return new ItemModifier { Item = resource, Current = amount };
		}

		/// <summary>
		/// Gems to finish the given time at once: per minute RUSH_FACTOR_1 % of a gem up to RUSH_RANGE_1 minutes,
		/// RUSH_FACTOR_2 % up to RUSH_RANGE_2 minutes and RUSH_FACTOR_3 % after; at least one gem.
		/// </summary>
		public ItemModifier CalculateRushCost(TimeSpan remaining)
		{
			float minutes = Mathf.Max(0f, (float)remaining.TotalMinutes);
			float range1 = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1);
			float range2 = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_2);
			float factor1 = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_1) / 100f;
			float factor2 = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_2) / 100f;
			float factor3 = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_3) / 100f;

			float gems = Mathf.Min(minutes, range1) * factor1
				+ Mathf.Clamp(minutes - range1, 0f, Mathf.Max(0f, range2 - range1)) * factor2
				+ Mathf.Max(0f, minutes - Mathf.Max(range1, range2)) * factor3;

			gems = minutes > 0f ? Mathf.Max(1f, Mathf.Ceil(gems)) : 0f;
			return new ItemModifier { Item = Gem, Current = -gems };
		}

		/// <summary>Gems to finish the location's remaining work (its whole duration when nobody works there).</summary>
		public ItemModifier CalculateRushCost(Location location)
		{
			if (location == null)
				return new ItemModifier { Item = Gem, Current = 0f };

			return CalculateRushCost(location.Countdown());
		}

		/// <summary>The fixed fee (RUSH_HALF_COST) that halves the location's remaining time.</summary>
		public ItemModifier CalculateHalfCost(Location location)
		{
			float gems = location != null && location.Countdown() > TimeSpan.Zero ? GlobalSettings.GetValue(GlobalSettings.Category.RUSH_HALF_COST) : 0f;
			return new ItemModifier { Item = Gem, Current = -gems };
		}

		/// <summary>Gems to finish a rehab's healing at once.</summary>
		public ItemModifier CalculateHealCost(Location rehab)
		{
			return CalculateRushCost(rehab);
		}

		/// <summary>A random amount of gems between min and max, skewed to min by the exponent.</summary>
		public ItemModifier GenerateGems(float min, float max, float exponent)
		{
			float t = Mathf.Pow(UnityEngine.Random.value, Mathf.Max(0.01f, exponent));
			return new ItemModifier { Item = Gem, Current = Mathf.Round(min + (max - min) * t) };
		}

		#endregion

		#region Buy now

		/// <summary>What buying the location now costs: its missing resources in gems and the rush of its work.</summary>
		public MissingInfo GetInstantBuyFull(Location location)
		{
			MissingInfo info = MissingManager.instance.Buy(location);
			bool allBuyable = info.canBuy || info.prices.Count == 0;
			ItemModifier rush = CalculateRushCost(location);

			if (rush.Current < 0f)
			{
				info.cost.Add(rush);
				info.sum.Current += rush.Current;
			}

			info.canBuy = allBuyable && info.cost.Count > 0;
			info.buyGems = !Covers(PurchaseQueue(info.cost));
			return info;
		}

		public MissingInfo GetInstantBuyMissing(Location location)
		{
			return GetInstantBuyFull(location);
		}

		/// <summary>
		/// The payments that buy a list of costs: each missing resource becomes its gem price followed by the
		/// resource it buys; gem costs are paid as they are.
		/// </summary>
		public Queue<ItemModifier> PurchaseQueue(List<ItemModifier> cost)
		{
			Queue<ItemModifier> queue = new Queue<ItemModifier>();
			if (cost == null)
				return queue;

			foreach (ItemModifier modifier in cost)
			{
				if (modifier == null || modifier.Item == null || modifier.Current == 0f)
					continue;

				if (modifier.Item.Id == GEM_ID)
				{
					queue.Enqueue(modifier);
					continue;
				}

				float amount = Mathf.Abs(modifier.Current);
				queue.Enqueue(MissingManager.instance.GemPrice(modifier.Item, amount));
				queue.Enqueue(new ItemModifier { Item = modifier.Item, Current = amount });
			}
			return queue;
		}

		/// <summary>Finishes the location at once (its costs paid before): its amount is filled and its work ends on the next tick.</summary>
		public void BuyInstantly(Location location)
		{
			if (location == null)
				return;

			if (location.Amount != null)
				location.Amount.ChangeToFull();

			Assignment assignment = Work.Find(location);
			if (assignment == null)
			{
				assignment = new Assignment
				{
					Type = AssignmentType.PRODUCTION,
					Location = location,
					People = new List<Person>(),
					Start = Hourglass.ProjectedNow,
					End = Hourglass.ProjectedNow
				};
				location.Assignment = assignment;
				Work.Add(assignment, true);
			}

			Work.Rush(assignment);
		}

		#endregion
	}
}
