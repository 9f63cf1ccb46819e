/*
 * Runs the value pack offers as a MonoBehaviour singleton. Awake puts every pack asset in a
 * catalog and wires UI events. When the game changes, a coroutine waits until the game is ready,
 * is not saving and the new buyer pack is enabled, then loops forever. Each pass lays the standard
 * packs' discount windows end to end, picks the offers that are live now, reloads the daily
 * reward, and pushes all of it to the offer view and the button badge. Purchase results come back
 * through OnPurchase, which marks the pack bought, restarts the chain for standard packs and
 * refreshes the content.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
	public class ValuePackManager : MonoBehaviour
	{
		public int HasBuyPackCount
		{
			get;
			private set;
		}


		/// <summary>
		/// Set by InitPackList. While it is false, OnPurchase skips the timer reset and the
		/// refresh, because UpdateContent iterates standardList.
		/// </summary>
		private bool _isInitialized = false;

		#region Inspectors

		[Header("Shop")]
		[SerializeField]
		private RectTransform shopContainer;

		[Header("Button")]
		[SerializeField]
		private ValuePackButton button;

		[Header("View")]
		[SerializeField]
		private ValuePackView packView;

		[Header("Main View")]
		[SerializeField]
		private ValueOfferView offerView;

		[Header("Manager Settings")]
		[SerializeField]
		private bool shouldAutoShowPack = false;

		[Header("Value Pack Data")]
		[SerializeField]
		private ValuePackOneData valuePackOne;

		[SerializeField]
		private ValuePackOneData valuePackOneWeak;

		[SerializeField]
		private ValuePackTwoData valuePackTwo;

		[SerializeField]
		private ValuePackThreeData valuePackThree;

		[SerializeField]
		private ValuePackFourData valuePackFour;

		[SerializeField]
		private ValuePackFiveData valuePackFive;

		[SerializeField]
		private ValuePackSixData valuePackSix;

		[SerializeField]
		private ValuePackGemData valuePackGemOne;

		[SerializeField]
		private ValuePackEightData valuePackEight;

		[SerializeField]
		private ValuePackNineData valuePackNine;

		[SerializeField]
		private ValuePackNineData valuePackNineWeak;

		[Header("Sarah Pack Data")]
		[SerializeField]
		private ValuePackSaraData valuePackSara;

		[Header("Daily Pack Data ")]
		[SerializeField]
		private ValuePackDailyData valuePackDaily;

		[Header("Daily Reward Data")]
		[SerializeField]
		private Sprite rewardIcon;

		[Header("Editor (testing only)")]
		[SerializeField]
		private bool fakeDays;

		#endregion

		#region Single Pack Methods

		/// <summary>
		/// Holds every serialized pack, including the ones left out of standardList, and is used
		/// only for SKU and name lookups.
		/// </summary>
		private List<ValuePackData> catalog = new List<ValuePackData>();

		/// <summary>
		/// Load uses this when the dailyRewardContent global setting is missing; JsonUtility
		/// overwrites a DailyRewardContent with its reward tiers and Order string.
		/// </summary>
		private string dailyContentFallback = "{\r\n  \"Rewards\": [\r\n    {\r\n      \"Resource\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 10\r\n      },\r\n      \"Gem\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 5\r\n      },\r\n      \"Essence\": {\r\n        \"Chance\": 60,\r\n        \"Amount\": 10\r\n      }\r\n    },\r\n    {\r\n      \"Resource\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 15\r\n      },\r\n      \"Gem\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 10\r\n      },\r\n      \"Essence\": {\r\n        \"Chance\": 60,\r\n        \"Amount\": 40\r\n      }\r\n    },\r\n    {\r\n      \"Resource\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 30\r\n      },\r\n      \"Gem\": {\r\n        \"Chance\": 20,\r\n        \"Amount\": 20\r\n      },\r\n      \"Essence\": {\r\n        \"Chance\": 60,\r\n        \"Amount\": 100\r\n      }\r\n    }\r\n  ],\r\n  \"Order\": \"0011111122\"\r\n}";

		/// <summary>
		/// Standard packs in the order their discount windows are chained. It stays null until
		/// InitPackList runs, and index 2 is the pack the live event override uses.
		/// </summary>
		private List<ValuePackData> standardList;

		public static ValuePackManager instance;

		/// <summary>
		/// Registers the catalog and wires the events. The timing loop is not started here; it
		/// starts when Game.OnGameChanged fires OnGameReady.
		/// </summary>
		void Awake()
		{
			instance = this;
			HasBuyPackCount = 0;
			catalog = new List<ValuePackData>();
			catalog.Add(valuePackOne);
			catalog.Add(valuePackOneWeak);
			catalog.Add(valuePackTwo);
			catalog.Add(valuePackThree);
			catalog.Add(valuePackFour);
			catalog.Add(valuePackFive);
			catalog.Add(valuePackSix);
			catalog.Add(valuePackGemOne);
			catalog.Add(valuePackEight);
			catalog.Add(valuePackNine);
			catalog.Add(valuePackNineWeak);
			catalog.Add(valuePackSara);
			catalog.Add(valuePackDaily);
			button.onClick.AddListener(ShowOfferView);
			packView.onBuy.AddListener(Buy);

			_currentReward.OnComplete = OnCollected;

			GlobalSettings.OnUpdate.AddListener(Load);
			Game.OnGameChanged.AddListener(OnGameReady);
		}

		private void OnCollected()
		{
			UpdateContent();
		}

		/// <summary>
		/// Rebuilds the daily reward from three sources: content from global settings or the
		/// fallback JSON, data from the dailyRewardData setting, and info from the saved
		/// dailyReward string when one exists.
		/// </summary>
		private void Load()
		{
			DailyRewardContent c = new DailyRewardContent();
			DailyRewardInfo i = new DailyRewardInfo();
			DailyRewardData d = new DailyRewardData();

			string contentSettings = GlobalSettings.GetString("dailyRewardContent", dailyContentFallback);
			JsonUtility.FromJsonOverwrite(contentSettings, c);

			string data = GlobalSettings.GetString("dailyRewardData", null);
			JsonUtility.FromJsonOverwrite(data, d);

			string info;
			if (Collection.TryGetString("dailyReward", out info))
			{
				JsonUtility.FromJsonOverwrite(info, i);
			}

			if (c != null && i != null && d != null)
			{
				_currentReward.Load(c, i, d);
			}
			else
			{
				Debug.Log(c != null);
				Debug.Log(i != null);
				Debug.Log(d != null);
			}

			// The daily pack shares this data object, and UpdateButton compares its timestamp to
			// tell whether the daily offer is new.
			valuePackDaily.Data = d;

			return;
		}

		/// <summary>
		/// Ignores isReady, because the coroutine itself waits on CheckConditions. Stopping the old
		/// coroutine first keeps only one loop running.
		/// </summary>
		private void OnGameReady(bool isReady)
		{
			if (_updateTimeCoroutine != null)
			{
				StopCoroutine(_updateTimeCoroutine);
				_updateTimeCoroutine = null;
			}

			_updateTimeCoroutine = StartCoroutine(UpdateTime());
		}

		/// <summary>
		/// Starts the standard pack chain again once it has run out. The chain's start is the first
		/// unbought pack's start, or now when forced. A first Calculate pass, which also saves,
		/// returns the chain's length. If start plus length is already past, the chain is rebuilt
		/// from now. For example, duration 3600 s, delay 600 s and three unbought packs give 12600
		/// s, so a start more than 3.5 hours ago forces a restart.
		/// </summary>
		public void TryToResetTimers(bool force = false)
		{
			try
			{
				for (int i = 0; i < standardList.Count; i++)
				{
					standardList[i].Init();
				}

				int totalDelay = 0;
				double seriesDifference = 0f;
				seriesDifference = 0f;

				DateTime lastStart = force ? Hourglass.ProjectedNow : FindStart();
				totalDelay = Calculate();

				DateTime lastEnd = lastStart.AddSeconds(totalDelay);
				// seriesDifference is zero here, so this only tests whether the chain ended before
				// now; |= keeps a force passed in by the caller.
				force |= lastEnd.AddSeconds(seriesDifference) < Hourglass.ProjectedNow;

				Calculate(force);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Loads packs from save in chain order and returns the saved start of the first unbought
		/// one, or now when every pack is bought.
		/// </summary>
		private DateTime FindStart()
		{
			DateTime first = Hourglass.ProjectedNow;

			for (int i = 0; i < standardList.Count; i++)
			{
				standardList[i].Load();

				if (standardList[i].settings.isBought)
				{
					continue;
				}

				first = standardList[i].settings.start;
				break;
			}

			return first;
		}

		/// <summary>
		/// Lays the unbought packs back to back and saves each one. Once force is true, either from
		/// the argument or from reaching a pack not yet marked isOld, it stays true for the rest of
		/// the loop, so later packs start at now plus the delay built up so far. Bought packs add
		/// no delay. With duration 7200 s and delay 1800 s, two forced packs run from now to now+2
		/// h and from now+2.5 h to now+4.5 h, and the return value is 18000.
		/// </summary>
		private int Calculate(bool force = false)
		{
			int delay = 0;
			defaultDuration = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DURATION);
			defaultDelay = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DELAY);

			for (int i = 0; i < standardList.Count; i++)
			{
				ValuePackData pack = standardList[i];

				// update from save
				pack.Load();

				if (pack.settings.isBought)
				{
					continue;
				}

				force |= !pack.settings.isOld;

				if (force)
				{
					pack.settings.isOld = true;
					pack.settings.start = Hourglass.ProjectedNow + TimeSpan.FromSeconds(delay);
				}

				// The end is always recomputed from the current duration, so a pack that keeps its
				// start still gets a new end when the setting changes.
				pack.settings.duration = TimeSpan.FromSeconds(defaultDuration);
				pack.settings.end = pack.settings.start + pack.settings.duration;
				pack.Save();

				delay += (defaultDelay + defaultDuration);
			}

			return delay;
		}

		public void AddBuyPackCount()
		{
			HasBuyPackCount++;
		}

		public void RemoveBuyPackCount(int subNum)
		{
			HasBuyPackCount -= subNum;
			if (HasBuyPackCount <= 0)
			{
				HasBuyPackCount = 0;
			}
		}
		#endregion

		public string LowPrincedSku { get; set; }
		#region Public

		/// <summary>
		/// Returns the first catalog pack whose SkuList contains sku. Null entries and empty lists
		/// are skipped, and null is returned when nothing matches.
		/// </summary>
		public ValuePackData GetValuePackBySku(string sku)
		{
			foreach (ValuePackData item in catalog)
			{
				if (item == null || item.SkuList == null || item.SkuList.Count == 0)
				{
					continue;
				}
				foreach (string skuItem in item.SkuList)
				{
					if (skuItem == sku)
					{
						return item;
					}
				}
			}
			return null;
		}

		public ValuePackData GetValuePackByName(string name)
		{
			foreach (ValuePackData item in catalog)
			{
				if (item.BundleName == name)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Passing seen as true clears the stored unseen counts, so after the view opens the badge
		/// counts only an uncollected reward.
		/// </summary>
		public void ShowOfferView()
		{
			offerView.UpdateContent(_currentStandard, _currentSpecial, _currentDaily, _currentReward);
			UpdateButton(_currentStandard, _currentSpecial, _currentDaily, _currentReward, true);
			offerView.Show();
		}

		public void View(ValuePackData valuePackData)
		{
			ValuePackContent content = Instantiate(valuePackData.contentPrefab);
			packView.Show(content, valuePackData);
		}

		public void Buy(ValuePackData valuePackData)
		{
			ShopManager.instance.GBusPurchase(valuePackData.Sku);
		}

		/// <summary>
		/// Returns null for a null prefab. The copy is parented with worldPositionStays false so it
		/// takes the container's layout, and the container is shown once it has a child.
		/// </summary>
		public ValuePackShopItem AddShopItem(ValuePackShopItem prefab)
		{
			if (prefab == null)
			{
				return null;
			}
			var instance = Instantiate(prefab.gameObject);
			var item = instance.GetComponent<ValuePackShopItem>();
			item.transform.SetParent(shopContainer, false);

			if (shopContainer.childCount > 0)
			{
				shopContainer.gameObject.SetActive(true);
			}

			return item;
		}

		/// <summary>
		/// DestroyImmediate removes the child at once, so childCount is already up to date when
		/// deciding to hide the empty container; Destroy would keep the child counted until the end
		/// of the frame.
		/// </summary>
		public void RemoveShopItem(ValuePackShopItem instance)
		{
			if (instance == null)
			{
				return;
			}

			instance.onBuy.RemoveAllListeners();
			instance.onMore.RemoveAllListeners();
			DestroyImmediate(instance.gameObject);

			if (shopContainer.childCount == 0)
			{
				shopContainer.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Keeps a pack's shop entry in step with its bought state: it creates the entry when
		/// missing and unbought, refreshes it while unbought, and removes it once bought. Packs
		/// with no shopItemPrefab are skipped.
		/// </summary>
		public void UpdateShopItem(ValuePackData valuePackData)
		{
			if (valuePackData.shopItemPrefab == null)
			{
				return;
			}
			if (valuePackData.shopItem == null && !valuePackData.settings.isBought)
			{
				valuePackData.shopItem = AddShopItem(valuePackData.shopItemPrefab);
				if (valuePackData.shopItem != null)
				{
					valuePackData.shopItem.onBuy.RemoveListener(Buy);
					valuePackData.shopItem.onBuy.AddListener(Buy);
					valuePackData.shopItem.onMore.RemoveListener(View);
					valuePackData.shopItem.onMore.AddListener(View);
				}
			}

			if (valuePackData.shopItem != null && !valuePackData.settings.isBought)
			{
				valuePackData.shopItem.UpdateContent(valuePackData);
			}

			if (valuePackData.shopItem != null && valuePackData.settings.isBought)
			{
				RemoveShopItem(valuePackData.shopItem);
				valuePackData.shopItem = null;
			}
		}

		#endregion

		private bool CheckConditions()
		{
			return Game.IsReady && !Game.IsSaving && Collection.World.UseNewBuyerPack;
		}

		/// <summary>
		/// Builds standardList only once. Its order sets both the chain order and which pack sits
		/// at index 2. The Sara and daily packs are initialized here but stay outside the chain.
		/// </summary>
		private void InitPackList()
		{
			if (_isInitialized)
			{
				return;
			}
			if (standardList != null)
			{
				return;
			}

			standardList = new List<ValuePackData>();
			standardList.Add(valuePackEight);
			standardList.Add(valuePackOne);
			standardList.Add(valuePackSix);
			standardList.Add(valuePackThree);
			standardList.Add(valuePackFive);
			standardList.Add(valuePackFour);
			standardList.Add(valuePackTwo);
			standardList.Add(valuePackGemOne);

			valuePackSara.Init();
			valuePackDaily.Init();

			_isInitialized = true;
		}

		private Coroutine _updateTimeCoroutine;

		private int defaultDuration;
		private int defaultDelay;

		private WaitForSeconds _waitMin;
		private WaitForSeconds _waitSec;

		/// <summary>
		/// After CheckConditions passes, it loops: reset the timers, refresh the content, then wait
		/// 60 s if the current standard pack ends an hour or more from now, otherwise 1 s so the
		/// countdown ticks. For example, 1 h 30 min floors to 1 and waits a minute, while 59 min
		/// floors to 0 and waits a second.
		/// </summary>
		private IEnumerator UpdateTime()
		{
			_waitMin = new WaitForSeconds(60f);
			_waitSec = new WaitForSeconds(1f);
			yield return new WaitUntil(CheckConditions);

			InitPackList();

			while (true)
			{
				TryToResetTimers();

				TimeSpan diffToEnd = UpdateContent();

				if (Mathf.FloorToInt((float)diffToEnd.TotalHours) > 0)
				{
					yield return _waitMin;
				}
				else
				{
					yield return _waitSec;
				}
			}
		}

		public void Refresh()
		{
			if (instance == null)
			{
				return;
			}

			if (_updateTimeCoroutine != null)
			{
				StopCoroutine(_updateTimeCoroutine);
				_updateTimeCoroutine = null;
			}

			_updateTimeCoroutine = StartCoroutine(UpdateTime());
		}

		private ValuePackData _currentStandard;
		private ValuePackSaraData _currentSpecial;
		private ValuePackDailyData _currentDaily;
		private DailyReward _currentReward = new DailyReward();

		/// <summary>
		/// Each offer counts 1 when its bundle name, or the daily pack's timestamp, differs from
		/// the stored value and the stored count is 0. The new value and the count are then saved,
		/// so the 1 lasts until the view is opened. An uncollected reward adds 1. For example, a
		/// standard pack changing from A to B counts 1; after ShowOfferView it counts 0, and B now
		/// matches.
		/// </summary>
		private void UpdateButton(ValuePackData standard, ValuePackSaraData special, ValuePackDailyData daily, DailyReward reward, bool seen)
		{
			int count = 0;
			int lastDaily;
			int standardCount = 0,
				specialCount = 0,
				dailyCount = 0,
				rewardCount = 0;

			List<Sprite> sprites = new List<Sprite>();

			rewardCount = reward.State.isCollected ? 0 : 1;

			// With the view open, only the reward icon is sent, and the count is at most 1.
			if (seen)
			{
				dailyCount = 0;
				standardCount = 0;
				specialCount = 0;
				Collection.TrySetInt("btn_seen_standard_count", standardCount);
				Collection.TrySetInt("btn_seen_special_count", specialCount);
				Collection.TrySetInt("btn_seen_daily_count", dailyCount);

				count = standardCount + specialCount + dailyCount + rewardCount;
				sprites.Add(rewardIcon);
				button.UpdateContent(sprites, count);
				return;
			}

			if (standard != null && !standard.IsBought)
			{
				string lastStandardStr = null;
				Collection.TryGetString("btn_seen_standard_value", out lastStandardStr);
				Collection.TryGetInt("btn_seen_standard_count", out standardCount);
				if (lastStandardStr != standard.BundleName && standardCount == 0)
				{
					Collection.TrySetString("btn_seen_standard_value", standard.BundleName);
					standardCount = 1;
				}
				sprites.Add(standard.buttonSprite);
			}
			else
			{
				standardCount = 0;
			}
			if (special != null && !special.IsBought)
			{
				string lastSpecialStr = null;
				Collection.TryGetString("btn_seen_special_value", out lastSpecialStr);
				Collection.TryGetInt("btn_seen_special_count", out specialCount);
				if (lastSpecialStr != special.BundleName && specialCount == 0)
				{
					Collection.TrySetString("btn_seen_special_value", special.BundleName);
					specialCount = 1;
				}
				sprites.Add(special.buttonSprite);
			}
			else
			{
				specialCount = 0;
			}
			if (daily != null && daily.Data != null && !daily.IsBought)
			{
				Collection.TryGetInt("btn_seen_daily_count", out dailyCount);
				Collection.TryGetInt("btn_seen_daily_value", out lastDaily);
				if (lastDaily != daily.Data.timestamp && dailyCount == 0)
				{
					Collection.TrySetInt("btn_seen_daily_value", daily.Data.timestamp);
					dailyCount = 1;
				}
				sprites.Add(daily.buttonSprite);
			}
			else
			{
				dailyCount = 0;
			}

			count = standardCount + specialCount + dailyCount + rewardCount;

			Collection.TrySetInt("btn_seen_standard_count", standardCount);
			Collection.TrySetInt("btn_seen_special_count", specialCount);
			Collection.TrySetInt("btn_seen_daily_count", dailyCount);
			sprites.Add(rewardIcon);

			button.UpdateContent(sprites, count);
		}

		/// <summary>
		/// Opens the current standard pack's view at most once a day. It first waits for product
		/// prices, and only continues while the buyer pack is enabled, auto show is on and the pack
		/// has an active discount. The stored vpds value is just a day of the month.
		/// </summary>
		private IEnumerator AutoShowPack(ValuePackData data)
		{
			yield return new WaitUntil(() => DaoyuSDKManager.Instance.productPriceInited == true);

			if (!Collection.World.UseNewBuyerPack)
			{
				yield break;
			}

			if (!shouldAutoShowPack)
			{
				yield break;
			}

			if (data == null)
			{
				yield break;
			}

			if (!data.hasDiscount)
			{
				yield break;
			}

			if (!data.settings.isDiscounted)
			{
				yield break;
			}

			int today = -1;
			Collection.TryGetInt("vpds", out today);

			if (today != Hourglass.ProjectedNow.Day)
			{
				today = Hourglass.ProjectedNow.Day;
				Collection.TrySetInt("vpds", today);
				View(data);
			}
		}

		/// <summary>
		/// Picks the current offers, pushes them to the view and the button, and returns the time
		/// left on the current standard pack. When several standard packs are discounted, the last
		/// one in list order wins. The Sara pack is always saved as not discounted. The daily pack
		/// is offered while unbought or when it is endless.
		/// </summary>
		private TimeSpan UpdateContent()
		{
			// This value is returned when no standard pack is discounted, which keeps UpdateTime
			// on minute-long waits.
			TimeSpan diffToEnd = TimeSpan.FromHours(3f);
			_currentStandard = null;
			_currentSpecial = null;
			_currentDaily = null;

			UpdateDiscount(valuePackSara);
			valuePackSara.settings.isDiscounted = false;
			valuePackSara.Save();

			for (int i = 0; i < standardList.Count; i++)
			{
				ValuePackData pack = standardList[i];

				UpdateDiscount(pack);
				pack.Save();

				if (pack.settings.isDiscounted && !pack.settings.isBought)
				{
					_currentStandard = pack;
					diffToEnd = pack.settings.end - Hourglass.ProjectedNow;
				}
			}
			//valentine limit time show
			if (IsDuringValentineDiscount())
			{
				// During the live event, the pack at index 2 becomes the current pack, and its
				// start and end are set from the event times in memory; they are not saved in this
				// method.
				_currentStandard = standardList[2];
				string settings2 = GlobalSettings.GetString("liveEventSettings", null);
				LiveEventsSettings liveEvents = JsonUtility.FromJson<LiveEventsSettings>(settings2);
				if (liveEvents.events != null && liveEvents.events.Count > 0)
				{
					LiveEventSetting currentEvent = liveEvents.events.Find((LiveEventSetting x) => x.name == "valentines");
					if (currentEvent != null)
					{
						string format = "dd/MM/yyyy HH:mm:ss";
						// Times are parsed as dd/MM/yyyy HH:mm:ss in UTC, and a failed parse
						// leaves DateTime.MinValue.
						DateTime.TryParseExact(currentEvent.end, format, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var end);
						end = end.ToUniversalTime();
						DateTime.TryParseExact(currentEvent.start, format, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var start);
						start = start.ToUniversalTime();
						_currentStandard.settings.end = end;
						_currentStandard.settings.start = start;
					}
				}
			}
			Coroutine autoShowCoroutine = StartCoroutine(AutoShowPack(_currentStandard));

			UpdateDiscount(valuePackDaily);
			valuePackDaily.Save();
			Load();

			if (valuePackSara != null && !valuePackSara.IsBought)
			{
				_currentSpecial = valuePackSara;
			}
			if (!valuePackDaily.IsBought || valuePackDaily.IsEndless)
			{
				_currentDaily = valuePackDaily;
			}

			offerView.UpdateContent(_currentStandard, _currentSpecial, _currentDaily, _currentReward);
			UpdateButton(_currentStandard, _currentSpecial, _currentDaily, _currentReward, false);

			return diffToEnd;
		}

		/// <summary>
		/// True only while the index 2 pack is unbought and now lies strictly between the parsed
		/// start and end of the event named valentines.
		/// </summary>
		public bool IsDuringValentineDiscount()
		{
			if (!standardList[2].settings.isBought)
			{
				string settings = GlobalSettings.GetString("liveEventSettings", null);
				LiveEventsSettings liveEvents = JsonUtility.FromJson<LiveEventsSettings>(settings);
				if (liveEvents != null && liveEvents.events != null && liveEvents.events.Count > 0)
				{
					LiveEventSetting currentEvent = liveEvents.events.Find((LiveEventSetting x) => x.name == "valentines");
					if (currentEvent != null)
					{
						string format = "dd/MM/yyyy HH:mm:ss";
						DateTime.TryParseExact(currentEvent.end, format, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var end);
						end = end.ToUniversalTime();
						DateTime.TryParseExact(currentEvent.start, format, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var start);
						start = start.ToUniversalTime();
						if (Hourglass.ProjectedNow < end && Hourglass.ProjectedNow > start)
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Packs without hasDiscount are left untouched. Otherwise isDiscounted is true only for an
		/// unbought pack with start &lt;= now &lt;= end; both ends count, so a pack is still
		/// discounted at exactly its end time.
		/// </summary>
		public void UpdateDiscount(ValuePackData valuePack)
		{
			if (!valuePack.hasDiscount)
			{
				return;
			}

			valuePack.settings.isDiscounted = true;
			TimeSpan diffToEnd = TimeSpan.Zero;
			diffToEnd = valuePack.settings.end - Hourglass.ProjectedNow;
			TimeSpan diffToStart = Hourglass.ProjectedNow - valuePack.settings.start;
			valuePack.settings.isDiscounted &= !valuePack.settings.isBought;
			valuePack.settings.isDiscounted &= diffToEnd >= TimeSpan.Zero;
			valuePack.settings.isDiscounted &= diffToStart >= TimeSpan.Zero;
		}

		/// <summary>
		/// A failed purchase or a null pack only refreshes the content. On success the pack records
		/// the purchase. If InitPackList has run, a standard pack restarts the chain from now, a
		/// buy animation plays where the pack was bought if it has a Person, and the content
		/// refreshes.
		/// </summary>
		public void OnPurchase(bool SUCCESS, ValuePackData valuePack)
		{
			if (!SUCCESS)
			{
				UpdateContent();
				return;
			}

			if (valuePack == null)
			{
				UpdateContent();
				return;
			}

			valuePack.OnPurchase();

			if (_isInitialized)
			{
				if (standardList.Contains(valuePack))
				{
					TryToResetTimers(true);
				}

				if (valuePack.Person != null)
				{
					switch (valuePack.UseType)
					{
						case ValuePackUseType.BUY_FROM_SHOP_ITEM:
							if (valuePack.shopItem != null)
							{
								valuePack.shopItem.StartBuyAnimation(valuePack.Person);
							}
							break;
						case ValuePackUseType.BUY_FROM_VIEW:
							packView.StartBuyAnimation(valuePack.Person);
							break;
					}
				}

				UpdateContent();
			}
		}

		/// <summary>
		/// Matches the product's sku against standardList only, and forwards each match to the pack
		/// overload.
		/// </summary>
		public void OnPurchase(bool SUCCESS, BillingProduct PRODUCT)
		{
			if (!SUCCESS || PRODUCT == null)
			{
				return;
			}

			foreach (var item in standardList)
			{
				if (item.Sku == PRODUCT.sku)
				{
					OnPurchase(SUCCESS, item);
				}
			}
		}
	}
}
