/*
 * Runs the potion-shop refresh panel: a countdown until a free refresh, and a button that
 * refreshes either for free or for a gem cost. Awake subscribes to game and localization events
 * and starts the object hidden. Enabling it or a game change restarts the Tick coroutine. Tick
 * waits until game data and the time check are ready, loads the saved last-refresh time, then
 * calls Refresh every half second. OnRefreshClick pays if needed, then ChangeCost stores the new
 * refresh time and recomputes heal build costs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class PotionRefreshView : MonoBehaviour
    {
        [Header("Text")]
        [SerializeField] private TextMeshProUGUI timerText;

        [Header("Buton")]
        [SerializeField] private RectTransform buttonContainer;
        [SerializeField] private TextMeshProUGUI normalButtonText;
        [SerializeField] private TextMeshProUGUI priceButtonText;
        [SerializeField] private Image gemIcon;
        [SerializeField] private Image refreshIcon;
        [SerializeField] private Button refreshButton;

        /// <summary>
        /// Cooldown in seconds between free refreshes, turned into the waitTime TimeSpan below.
        /// </summary>
        private const double REFRESH_COOLDOWN = 21600.0D; // 6 hours
        private const int GEM_COST = 25;

        /// <summary>
        /// The integer constants below are localization ids passed to Localization.Get.
        /// </summary>
        private const int POTION_SHOP = 765;
        private const int REFRESH_IN_TID = 712;
        private const int REFRESH_SHOP_TID = 766;
        private const int GO_ONLINE_TID = 677;

        /// <summary>
        /// MinValue means no refresh has ever been saved; that makes the elapsed time huge, so a
        /// free refresh is available at once.
        /// </summary>
        private DateTime lastRefreshTime = DateTime.MinValue;
        private TimeSpan timeElapsed = TimeSpan.Zero;
        private TimeSpan waitTime = TimeSpan.FromSeconds(REFRESH_COOLDOWN);
        private string timeStr = string.Empty;

        private bool isOnline;
        private bool toggleFlavor;
        /// <summary>
        /// Key used for the saved last-refresh time in Collection, and also passed to TryToPay.
        /// </summary>
        private const string POTION_REFRESH_SAVE = "potionRefresh";

        /// <summary>
        /// The running Tick coroutine, or null; OnDisable stops it so that no two tickers ever run
        /// at once.
        /// </summary>
        private Coroutine ticker;

        private void Awake()
        {
            Game.OnGameChanged.AddListener(Initialize);
            Localization.OnUpdate.AddListener(Refresh);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// When canUse is true only the plain label is shown; otherwise the price label is shown
        /// together with the gem and refresh icons. The disabled argument is not read.
        /// </summary>
        private void UpdateButton(bool canUse, string content, bool disabled = false)
        {
            normalButtonText.enabled = canUse;
            priceButtonText.enabled = !canUse;
            gemIcon.enabled = !canUse;
            refreshIcon.enabled = !canUse;
            if (canUse)
            {
                normalButtonText.text = content;
            }
            else
            {
                priceButtonText.text = content;
            }
        }

        private void UpdateText(string content)
        {
            // A null or empty string hides the timer line instead of showing an empty label.
            if (string.IsNullOrEmpty(content))
            {
                if (timerText.gameObject.activeSelf)
                {
                    timerText.gameObject.SetActive(false);
                }
                return;
            }
            if (!timerText.gameObject.activeSelf)
            {
                timerText.gameObject.SetActive(true);
            }
            timerText.text = content;
        }

        private void OnEnable()
        {
            // Stops any ticker and hides the button before starting a new one.
            OnDisable();
            Initialize(true);
        }

        private void OnDisable()
        {
            refreshButton.gameObject.SetActive(false);
            if (ticker != null)
            {
                StopCoroutine(ticker);
                ticker = null;
            }
        }

        private void Initialize(bool gameChanged)
        {
            // Game-change events can arrive while the panel is hidden; no ticker is started then,
            // and OnEnable starts one later.
            if (!isActiveAndEnabled)
            {
                return;
            }
            OnDisable();
            ticker = StartCoroutine(Tick());
        }

        private IEnumerator Tick()
        {
            // Waits until the game, its data and the time check are all ready, because the saved
            // time and Hourglass.ProjectedNow are used below.
            yield return new WaitUntil(() => Game.IsReady && Collection.IsGameDataLoaded && Hourglass.IsChecked);

            // Without an enforced time check the panel only shows the go-online text, and the
            // coroutine ends without ticking.
            if (!Hourglass.IsEnforced)
            {
                if (!refreshButton.gameObject.activeSelf)
                {
                    refreshButton.gameObject.SetActive(false);
                }
                UpdateText(Localization.Get(GO_ONLINE_TID));
                ticker = null;
                yield break;
            }

            string loadDateString = null;

            if (Collection.TryGetString(POTION_REFRESH_SAVE, out loadDateString))
            {
                // The saved string is turned back into a DateTime by Hourglass; without a save the
                // time falls back to MinValue.
                lastRefreshTime = Hourglass.DateTimeFromString(loadDateString);
            }
            else
            {
                lastRefreshTime = DateTime.MinValue;
            }

            //has to come after possible first refresh
            if (!refreshButton.gameObject.activeSelf)
            {
                refreshButton.gameObject.SetActive(true);
            }

            WaitForSeconds _tickTime = new WaitForSeconds(0.5F);
            while (true)
            {
                // Flips every half second so the hour/minute separator switches between the
                // colour-tagged colon and a plain colon on alternate ticks.
                toggleFlavor = !toggleFlavor;
                Refresh();
                yield return _tickTime;
            }
        }

        private void Refresh()
        {
            isOnline = Hourglass.IsChecked && Hourglass.IsEnforced;
            // Example: 1.5 hours after the last refresh, timeLeft is 4:30:00 and shows "04:30".
            // Before any refresh, timeLeft is negative and the free button is shown.
            timeElapsed = Hourglass.ProjectedNow - lastRefreshTime;
            TimeSpan timeLeft = waitTime - timeElapsed;
            // Hours and Minutes are TimeSpan components, not totals; with a 6-hour cooldown
            // timeLeft never reaches a full day.
            var hours = timeLeft.Hours;
            var minutes = timeLeft.Minutes;


            if (!isOnline)
            {
                UpdateText(Localization.Get(GO_ONLINE_TID));
                UpdateButton(false, string.Empty, true);
                return;
            }
            else if (timeLeft.TotalSeconds <= 0)
            {
                UpdateText(null);
                UpdateButton(true, Localization.Get(REFRESH_SHOP_TID), false);
                return;
            }
            else
            {
                string flavor = toggleFlavor ? "<color=#99ff9100>:</color>" : ":";
                string time = string.Format("{0:00}{1}{2:00}", hours, flavor, minutes);
                string refreshIn = string.Format("{0} <color=#99ff91>{1}</color>", Localization.Get(REFRESH_IN_TID), time);
                // While cooling down, the button shows the gem price instead of a free refresh.
                UpdateButton(false, GEM_COST.ToString(), false);
                UpdateText(refreshIn);
            }
        }

        public void OnRefreshClick()
        {
            // Uses timeElapsed from the last Refresh tick, so it can lag the real time by up to
            // half a second.
            TimeSpan timeLeft = waitTime - timeElapsed;
            var minutes = timeLeft.Minutes;
            var seconds = timeLeft.Seconds;


            // A negative Current represents spending GEM_COST gems.
            ItemModifier cost = new ItemModifier
            {
                Item = Collection.GetObject<DriftwoodIsland.Data.Resource>("resource_gem"),
                Current = -GEM_COST
            };

            // Once the cooldown is over the refresh is free and nothing is charged.
            if (timeLeft.TotalSeconds <= 0)
            {
                ChangeCost();
            }
            else if (ShopManager.instance.CanPay(cost))
            {
                ShopManager.instance.TryToPay(cost, "Potion Refresh", POTION_REFRESH_SAVE);

                ChangeCost();
            }
            else
            {
                // Without enough gems the cost goes to MissingManager and MissingView, with this
                // method set as the callback.
                MissingInfo pay = MissingManager.instance.Buy(cost);
                pay.callback = new Action(OnRefreshClick);
                MissingView.instance.Show(pay);
            }
        }

        private void ChangeCost()
        {
            // Restarts the cooldown from the projected current time, saves it and schedules an
            // auto-save.
            lastRefreshTime = Hourglass.ProjectedNow;
            Collection.TrySetString(POTION_REFRESH_SAVE, Hourglass.DateTimeToString(lastRefreshTime));
            Game.Instance.ScheduleAutoSave();
            Refresh();

            // Builds whose Generated value names a HealType are the heal builds whose costs are
            // replaced.
            List<string> healTypes = Enum.GetNames(typeof(BuffHelper.HealType)).ToList();

            var hasHeals = Collection.GetGroup<DriftwoodIsland.Data.Build>("build", true)
            .FindAll(x => !string.IsNullOrEmpty(x.Generated) && healTypes.Contains(x.Generated));

            foreach (var item in hasHeals)
            {
                // Parse cannot fail here because the filter above kept only names found in the
                // enum.
                BuffHelper.HealType ht = (BuffHelper.HealType)Enum.Parse(typeof(BuffHelper.HealType), item.Generated);
                var newBuild = BuffHelper.CreateHealBuild(ht);

                item.Cost = null;
                // Only the Cost is copied from a freshly created heal build; the build itself is
                // then dropped.
                item.Cost = newBuild.Cost;

                newBuild.Cost = null;
                newBuild = null;
            }

            // Redraws the build view so the replaced costs are shown.
            Game.BuildView.Refresh();

        }




    }
}
