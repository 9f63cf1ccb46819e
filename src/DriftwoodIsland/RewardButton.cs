/*
 * A rewarded-video button. Once the live event dispatcher reports ready, the CheckVideo coroutine
 * checks every second whether an ad video is available and the RewardData cooldown allows one. If
 * so, the button is shown with a looping speech-bubble animation. A click hides the button, starts
 * RewardData's next delay, stops all coroutines and plays the video. A successful video opens the
 * reward view and restarts the polling. While the "xmas" live event is started and not ended, the
 * sprite, icon and reward switch from gems to socks. Gem settings are read from a global JSON
 * setting, with built-in defaults.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;


namespace DriftwoodIsland
{
    [RequireComponent(typeof(CanvasGroup))]
    public class RewardButton : UIBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private RectTransform bubble;
        [SerializeField] private RewardView rewardView;
        [SerializeField] private Sprite inactiveBox;
        [SerializeField] private TimeStatView timeStatView;
        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private TextMeshProUGUI debugText;
        /// <summary>
        /// Filled by LoadLastTime from the "lastGotGems" string, or set to DateTime.MinValue when
        /// that string is missing or cannot be parsed.
        /// </summary>
        private DateTime lastGotGems;

        Image buttonImage;

        [Header("Flavor Gems")]
        [SerializeField] private Sprite spriteGems;
        [SerializeField] private Image iconGems;
        [Header("Flavor Socks")]
        [SerializeField] private Sprite spriteSocks;
        [SerializeField] private Image iconSocks;

        /// <summary>
        /// One cached one-second wait, reused on every pass of CheckVideo so no new wait object is
        /// made each loop.
        /// </summary>
        WaitForSeconds _wait = new WaitForSeconds(1);
        TimeSpan duration;
        Sequence bubbleAnim;
        CanvasGroup canvasGroup;

        /// <summary>
        /// Holds the ad cooldown. It is created in Awake but only initialized on the first pass of
        /// CheckVideo.
        /// </summary>
        RewardData rewardData;
        /// <summary>
        /// Set in Start from the "androidRewardSettings" global JSON; it supplies the gem amount
        /// GiveGemReward gives.
        /// </summary>
        AndroidRewardSettings rewardSettings;

        protected override void Awake()
        {
            base.Awake();

            // Subscribes before any early deactivation, so OnGameChanged can still switch the
            // object back on once the game is ready.
            Game.OnGameChanged.AddListener(OnGameChanged);
            if (!Game.IsReady)
            {
                // An inactive object does not run Start, so polling and bubble setup wait until
                // OnGameChanged activates it.
                gameObject.SetActive(false);
            }

            rewardData = new RewardData();

            buttonImage = button.GetComponent<Image>();
            timeStatView.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            // Both start hidden; only ShowButton, called from CheckVideo, turns them on.
            button.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);

            StartCoroutine(CheckVideo());

            bubble.localScale = Vector3.zero;
            // One cycle lasts 10.7 seconds: wait 5 s, pop in over 1.3 s, hold 4 s, shrink over 0.4
            // s. SetLoops(-1) repeats it forever.
            bubbleAnim = DOTween.Sequence();
            bubbleAnim.AppendInterval(5);
            bubbleAnim.Append(bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
            bubbleAnim.AppendInterval(4);
            bubbleAnim.Append(bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
            bubbleAnim.SetLoops(-1);

            canvasGroup = GetComponent<CanvasGroup>();

            Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
            OnTutorialUpdate();

            GlobalSettings.OnUpdate.AddListener(OnSettingsUpdate);

            // Null JSON results and parse exceptions both fall back to a 10800-second delay and 30
            // gems, the same values as the AndroidRewardSettings field defaults.
            try
            {
                string jsonstr = GlobalSettings.GetString("androidRewardSettings");  
                AndroidRewardSettings apiSetting = JsonUtility.FromJson<AndroidRewardSettings>(jsonstr);
                
                if (apiSetting != null)
                {
                    rewardSettings = apiSetting;
                    
                }
                else
                {
                    rewardSettings = new AndroidRewardSettings()
                    {
                        Delay = 10800,
                        Amount = 30
                    };
                }

            }
            catch
            {
                rewardSettings = new AndroidRewardSettings()
                {
                    Delay = 10800,
                    Amount = 30
                };
            }
            // Turns the configured delay into a TimeSpan; for example, 10800 gives 3 hours.
            duration = TimeSpan.FromSeconds(rewardSettings.Delay);
        }

        private void OnGameChanged(bool change)
        {
            if (!Game.IsReady)
            {
                gameObject.SetActive(false);
            }
            else
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        private void LoadLastTime()
        {
            string timeString;

            if (Collection.TryGetString("lastGotGems", out timeString))
            {
                if (!DateTime.TryParse(timeString, out lastGotGems))
                {
                    lastGotGems = DateTime.MinValue;
                }
            }
            else
            {
                lastGotGems = DateTime.MinValue;
            }
        }

        void OnSettingsUpdate()       
        {
            rewardData.UpdateSettings();
        }

        /// <summary>
        /// Only the settings listener is removed here; the game-changed and tutorial listeners stay
        /// registered.
        /// </summary>
        protected override void OnDestroy()
        {
            GlobalSettings.OnUpdate.RemoveListener(OnSettingsUpdate);
        }

        bool CheckLiveEventManagerReady()
        {
            return LiveEventDispatcher.instance != null && LiveEventDispatcher.instance.IsReady;
        }

        /// <summary>
        /// Uses the same three checks as CheckVideo, so a direct call cannot show the button while
        /// no ad is allowed.
        /// </summary>
        void ShowButton()
        {
            if (AdsManager.instance == null || !AdsManager.instance.IsVideoAvailable || !rewardData.CanShowAd)
            {
                Debug.Log("Can't show button");
                return;
            }

            TryToSwitchButton();

            button.gameObject.SetActive(true);
            bubble.gameObject.SetActive(true);

            bubble.DOKill();

            // Rewind plus Play restarts the bubble cycle from its 5-second wait every time the
            // button appears.
            if (bubbleAnim != null)
            {
                bubbleAnim.Rewind();
                bubbleAnim.Play();
            }

            button.image.DOKill();
            button.image.material.DOKill();
            // Tweens the material's "_GrayscaleStrenght" value to 0 and the colour to opaque white
            // over 0.3 s.
            button.image.material.DOFloat(0, "_GrayscaleStrenght", 0.3f).SetEase(Ease.InQuad);
            button.image.DOColor(new Color(1, 1, 1, 1), 0.3f).SetEase(Ease.InQuad);
        }

        void HideButton()
        {
            Debug.Log("Hide button");
            TryToSwitchButton();

            button.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);
            bubble.DOKill();
            bubbleAnim.Rewind();
        }

        /// <summary>
        /// Picks the sock sprite and icon only when the "xmas" event exists, has save data and
        /// settings, and is started but not ended. In every other case, including a missing
        /// dispatcher, it falls back to gems.
        /// </summary>
        private void TryToSwitchButton() {
            if (LiveEventDispatcher.instance != null)
            {
                LiveEventBase liveEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
                if (liveEvent != null)
                {
                    if (liveEvent.SaveData != null && liveEvent.Setting != null)
                    {
                        if (liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded)
                        {
                            button.image.sprite = spriteSocks;

                            //Toggle Icon
                            if (iconGems.gameObject.activeSelf)
                                iconGems.gameObject.SetActive(false);
                            if (!iconSocks.gameObject.activeSelf)
                                iconSocks.gameObject.SetActive(true);

                            return;
                        }
                    }
                }
            }
            button.image.sprite = spriteGems;

            //Toggle Icon
            if (!iconGems.gameObject.activeSelf)
                iconGems.gameObject.SetActive(true);
            if (iconSocks.gameObject.activeSelf)
                iconSocks.gameObject.SetActive(false);
        }

        /// <summary>
        /// In the xmas case it adds the paradrop sock reward and returns without calling
        /// UpdateView. Otherwise it adds one gem and updates the view from rewardData.
        /// </summary>
        void ShowReward()
        {
            rewardView.Show();

            // Reads LiveEventDispatcher.instance without a null check.
            LiveEventBase liveEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
            if (liveEvent != null)
            {
                if (liveEvent.SaveData != null && liveEvent.Setting != null)
                {
                    if (liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded)
                    {
                        StoryRewardItem reward = LiveEventDispatcher.instance.GetXmasRewards().GetParadrop();

                        string itemStr = null;

                        switch (reward.Type)
                        {
                            case StoryRewardType.NormalSock:
                                itemStr = "part_normal_sock";
                                break;
                            case StoryRewardType.GoldenSock:
                                itemStr = "part_golden_sock";
                                break;
                        }

                        rewardView.AddReward(Collection.GetObject(itemStr) as Item, reward.Amount);

                        return;
                    }
                }
            }

            rewardView.AddReward(Collection.GetObject("resource_gem") as Item, 1);
            rewardView.UpdateView(rewardData);
        }

        IEnumerator CheckVideo()
        {
            // Blocks until LiveEventDispatcher exists and is ready; the cooldown is not checked
            // before that.
            yield return new WaitUntil(CheckLiveEventManagerReady);

            while (true) {

                // Init runs once per RewardData object, and every later pass only checks for a
                // reset.
                if(!rewardData.IsInitialized)
                {
                    rewardData.Init();
                }

                rewardData.TryToReset();

                // The activeSelf check keeps ShowButton from restarting the bubble and colour
                // tweens every second while the button is already shown.
                if (AdsManager.instance != null && AdsManager.instance.IsVideoAvailable && rewardData.CanShowAd && !button.gameObject.activeSelf)
                {
                    ShowButton();
                }

                // One frame passes before the debug text reads rewardData.State; the loop then
                // sleeps one second.
                yield return null;

                if(debugText != null)
                {
                    debugText.text = rewardData.State;
                }

                yield return _wait;
            }
        }

        private void OnTutorialUpdate()
        {
            // Alpha 0 only makes the button invisible; OnClick repeats the tutorial check so an
            // invisible button does nothing.
            canvasGroup.alpha = Game.Instance.TutorialCanOpen("reward") ? 1 : 0;
        }

        public void OnClick()
        {
            if (!Game.Instance.TutorialCanOpen("reward"))
            {
                return;
            }

            AudioController.Play("button_click");
            // The button is hidden before the availability check, so a failed check still leaves
            // it hidden.
            HideButton();

            if (AdsManager.instance == null || !AdsManager.instance.IsVideoAvailable || !rewardData.CanShowAd)
            {
                return;
            }

            rewardData.TryToReset();
            // NextDelay stamps the current time and saves, so CanShowAd turns false until the new
            // delay passes.
            rewardData.NextDelay();

            // Stops CheckVideo so the hidden button cannot come back while the video plays;
            // OnVideoReward or OnGemCollect starts it again.
            StopAllCoroutines();
            AdsManager.instance.ShowVideo("FedUp", "Video4Gems", OnVideoReward);
        }
        /// <summary>
        /// Runs the collect path without a video: OnGemCollect saves the time and restarts polling,
        /// then the reward is given.
        /// </summary>
        private void AndroidGems()
        {
            HideButton();
            OnGemCollect();
            Collection.TrySetString("lastGotGems", Hourglass.ProjectedNow.ToString());
            GiveGemReward();
        }

        private void GiveGemReward() {
            

            ItemModifier mod = new ItemModifier();

            LiveEventBase liveEvent = LiveEventDispatcher.instance.LiveEvents.Find(x => x.Id == "xmas");
            if (liveEvent != null)
            {
                if (liveEvent.SaveData != null && liveEvent.Setting != null)
                {
                    if (liveEvent.SaveData.IsStarted && !liveEvent.SaveData.IsEnded)
                    {
                        StoryRewardItem reward = LiveEventDispatcher.instance.GetXmasRewards().GetParadrop();
                        string itemStr = null;
                        // Localization id of the gem message, used unless the reward type is one
                        // of the two sock types below.
                        int strId = 735; //Send OMG Gems

                        switch (reward.Type)
                        {
                            case StoryRewardType.NormalSock:
                                itemStr = "part_normal_sock";
                                strId = 768; //Send OMG Normal Socks
                                break;
                            case StoryRewardType.GoldenSock:
                                itemStr = "part_golden_sock";
                                strId = 769; //Send OMG Golden Socks
                                break;
                        }

                        mod.Item = Collection.GetObject(itemStr) as Item;

                        mod.Current = reward.Amount;

                        // The item is credited with a Gain change tagged "Rewarded box", so the
                        // amount given matches mod.Current shown in the toast.
                        Collection.GetObject<DriftwoodIsland.Data.Item>(itemStr).Change(new Change()
                        {
                            current = mod.Current
                        }, ResourceChangeType.Gain, "Rewarded box");

                        ToastView.AddToastMessage(string.Format(Localization.Get(strId), (int)mod.Current), 2.5f);

                        // Flies max(5, amount) icons to the xmas button; Min over a single value
                        // returns that value, so for example 3 socks animate 5 icons and 8 animate
                        // 8.
                        AnimationSequence.AnimateIcon(mod.Item, transform as RectTransform, XmasButton.instance.AnimationTarget, Mathf.Min(new int[] { Mathf.Max(5, reward.Amount) }), 1f, 0f);
                        AudioController.Play("reward_collect");
                        return;
                    }
                }
            }

            mod.Item = (Item)Collection.GetObject<Resource>("resource_gem");

            // Gives the configured amount, for example 30 with the defaults, not the single gem
            // listed by ShowReward.
            mod.Current = rewardSettings.Amount;

            Collection.GetObject<Resource>("resource_gem").Change(new Change()
            {
                current = mod.Current
            }, ResourceChangeType.Gain, "Rewarded box");

            ToastView.AddToastMessage(string.Format(Localization.Get(735), (int)mod.Current), 2.5f);

            // Icon count is clamped to 5..10: 30 gems animate 10 icons and 3 gems animate 5.
            AnimationSequence.AnimateIcon(mod.Item, transform as RectTransform, Game.ResourcesView.GetView(Collection.GetObject<Resource>(mod.Item.Id)).AnimationTarget, Mathf.Min(10, Mathf.Max(5, (int)mod.Current)), 1f, 0f);
            AudioController.Play("reward_collect");
        }

        /// <summary>
        /// Stores the current projected time as "lastGotGems", reads it back into lastGotGems and
        /// restarts polling.
        /// </summary>
        private void OnGemCollect() {
            Collection.TrySetString("lastGotGems", Hourglass.ProjectedNow.ToString());
            LoadLastTime();
            StartCoroutine(CheckVideo());
        }

        /// <summary>
        /// Only success hides the button, shows the reward and restarts CheckVideo; a failed video
        /// leaves polling stopped.
        /// </summary>
        private void OnVideoReward(bool success) {
            if (success)
            {
                HideButton();
                ShowReward();
                StartCoroutine(CheckVideo());
            }
        }
    }
}
