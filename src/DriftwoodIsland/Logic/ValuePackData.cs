/*
 * Keeps each value pack's purchase state and works out its store SKU, price and discount text for
 * the shop. ValuePackSettings reads and writes bought, old and start-time values in Collection
 * under keys built from the pack name. ValuePackData owns one settings struct: Load fills it and
 * then calls ValuePackManager.UpdateDiscount, and Save writes it back. Sku picks the full or
 * discounted store id from settings.isDiscounted, and Price and Discount look that id up in
 * DaoyuSDKManager's price dictionary. Subclasses supply titles, item rows and purchase rewards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	public class ValuePackEvent : UnityEngine.Events.UnityEvent<ValuePackData>
	{
	}

	[Serializable]
	public struct ValuePackSettings
	{
		public bool isOld;
		public bool isBought;
		public bool isDiscounted;
		public DateTime start;
		public DateTime end;
		public TimeSpan duration;
		public string name;

		/// <summary>
		/// Keys are the pack name plus a suffix, so a pack named "gem" reads "gemIsBought",
		/// "gemStartTime" and "gemIsOldStr"; end and duration are not read here.
		/// </summary>
		public void ReadSettings(string name)
		{
			// Every read starts the pack as discounted, whatever was stored before.
			isDiscounted = true;
			this.name = name;

			var boughtKey = $"{name}IsBought";
			var startTimeKey = $"{name}StartTime";
			var isOld = $"{name}IsOldStr";

			var paymentOk = 0;
			if (Collection.TryGetInt(boughtKey, out paymentOk))
				isBought = paymentOk == 1;
			else
				isBought = false;

			string startTime;
			// Parsed with the current culture, the same culture WriteSettings formats with, so a
			// stored value round-trips only while that culture stays the same.
			if (Collection.TryGetString(startTimeKey, out startTime))
				start = Convert.ToDateTime(startTime, CultureInfo.CurrentCulture);
			else
				start = Hourglass.ProjectedNow;

			var isOldCollection = 0;
			// Any positive stored value counts as old; with no key, isOld keeps the value it
			// already had, because there is no else branch.
			if (Collection.TryGetInt(isOld, out isOldCollection))
				this.isOld = isOldCollection > 0;
		}

		/// <summary>
		/// Uses the name set by ReadSettings, so ReadSettings must run first; isDiscounted, end and
		/// duration are not persisted.
		/// </summary>
		public void WriteSettings()
		{
			var boughtKey = $"{name}IsBought";
			var startTimeKey = $"{name}StartTime";
			var isOld = $"{name}IsOldStr";

			var paymentOk = isBought ? 1 : 0;
			var startTime = Convert.ToString(start, CultureInfo.CurrentCulture);

			Collection.TrySetInt(boughtKey, paymentOk);
			Collection.TrySetString(startTimeKey, startTime);
			Collection.TrySetInt(isOld, this.isOld ? 1 : 0);
		}

		public override string ToString()
		{
			var sb = $"[ValuePackSettings]\n";
			sb += $"name : {name}\n";
			sb += $"isBought : {isBought}\n";
			// The "isDisplayed" label prints the isDiscounted flag.
			sb += $"isDisplayed: {isDiscounted}\n";
			sb += $"start : {start}\n";
			sb += $"end : {end}\n";
			sb += $"duration : {duration}\n";
			return sb;
		}
	}

	[System.Serializable]
	public class ValuePackData
	{
		/// <summary>
		/// Unity does not serialize this; it is filled at runtime by Load.
		/// </summary>
		[NonSerialized]
		public ValuePackSettings settings;
		[SerializeField] protected string storeSKU;

		[SerializeField] private string _discount;

		public bool hasDiscount;
		
		[SerializeField] protected string name = string.Empty;
		protected string _price;
		public Sprite buttonSprite;
		[HideInInspector] public ValuePackShopItem shopItem;
		[HideInInspector] public ValuePackContent content;
		public ValuePackShopItem shopItemPrefab;
		public ValuePackContent contentPrefab;
		[NonSerialized]
		public ValuePackUseType UseType;

		protected const int BUNDLE_TRANSLATION_ID = 345;

		/// <summary>
		/// Both store ids of the pack; for storeSKU "pack1" this gives "pack1" and
		/// "pack1.discount".
		/// </summary>
		public virtual List<string> SkuList { get { return new List<string>() {storeSKU, $"{storeSKU}.discount"}; } }
		public virtual string Sku { get { return settings.isDiscounted ? $"{storeSKU}.discount" : $"{storeSKU}"; } }

		public string BundleName => name;

		public virtual string BundleTitle => string.Empty;

		public virtual string BundleDescription => string.Empty;

		public virtual Person Person => null;

		public virtual List<PackItemData> PackItems => null;

		public virtual string Price
		{
			get
			{
				Debug.Log(Sku);
				int skuPrice = 0;
						
				// The price is looked up under Sku + "_1" first and then under the bare Sku; for
				// example, "pack1.discount" tries "pack1.discount_1" and then "pack1.discount". It
				// returns null if neither key is found.
				if (!DaoyuSDKManager.Instance.m_ValuePackDic.TryGetValue (Sku + "_1", out skuPrice))
				{
					if (!DaoyuSDKManager.Instance.m_ValuePackDic.TryGetValue(Sku, out skuPrice))
						return null;
				}
				
				string currency = "元";
				var productPrice = $"{skuPrice} {currency}".ToUpper();
				
				return productPrice;
			}
		}

		public virtual string Discount
		{
			get
			{
				// Returns "0" before prices have been loaded into the dictionary.
				if (DaoyuSDKManager.Instance.m_ValuePackDic == null || DaoyuSDKManager.Instance.m_ValuePackDic.Count == 0)
					return "0";
				
				if (Sku.Contains("discount"))
				{
					int discountPrice = 0;
					Debug.Log("Sku: " + Sku);
					if (!DaoyuSDKManager.Instance.m_ValuePackDic.TryGetValue(Sku + "_1", out discountPrice))
					{
						Debug.LogError("Not Found the discount price");
						return null;
					}	
					string fullPriceSku = Sku.Split(new string[]{".discount"}, System.StringSplitOptions.RemoveEmptyEntries)[0]; //.discount 를 기준으로 String 을 나누어 full price SKU 만 추출
					int fullPrice = 0;
					Debug.Log("fullPriceSku: " + fullPriceSku);
					if (!DaoyuSDKManager.Instance.m_ValuePackDic.TryGetValue(fullPriceSku + "_1", out fullPrice))
					{
						Debug.LogError("Not Found the price before discount");
						return null;
					}	
					// Integer percent of the discounted price over the full price: 12 and 30 give
					// 1200 / 30 = 40, so "40%".
					_discount = $"{discountPrice * 100 / fullPrice}%";
				}
				// When the Sku has no "discount" in it, the value left in _discount from an
				// earlier call or from serialization is returned.
				return settings.isDiscounted ? _discount : string.Empty;
			}
		}

		protected virtual bool BoughtCondition()
		{
			return false;
		}

		/// <summary>
		/// Once BoughtCondition reports true, the flag is stored in settings and stays true; the
		/// base condition is always false.
		/// </summary>
		public virtual bool IsBought
		{
			get
			{
				if (BoughtCondition())
					settings.isBought = true;
				return settings.isBought;
			}
		}

		public virtual void Save()
		{
			settings.WriteSettings();
		}

		public virtual void Load()
		{
			// Settings must be read before UpdateDiscount runs, because ReadSettings resets
			// isDiscounted to true.
			settings.ReadSettings(name);
			ValuePackManager.instance.UpdateDiscount(this);
		}

		public virtual void Init()
		{
			Load();
		}

		public virtual void OnPurchase()
		{
		}
	}
}
