/*
 * Runs the winter garden minigame in a sliding dialog, either on its own or on behalf of a Garden
 * story object passed to Show(Garden). Show loads the "GameGardenWinter" prefab asynchronously.
 * WaitForLoad then builds and wires the game and starts it from the story garden's data, keeping
 * that data only when its group id matches. While storyGarden is set, progress flows through its
 * Save, LevelComplete and End methods; otherwise it is stored under the "winter" key. Rewards from
 * a visit are animated on hide, and OnHideEnd destroys the game, stops the winter chimes and
 * restores the music playlist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class DialogGardenWinter : DialogView
    {
        /// <summary>
        /// Awake assigns it, and other code reaches the dialog through it.
        /// </summary>
        public static DialogGardenWinter instance;

        [Header("References")]
        [SerializeField]
        RectTransform rootView;

        VelmeRel.Game.GardenWinter.GameGarden game;
        /// <summary>
        /// The story garden driving the current visit. While it is set, saves go through it instead
        /// of the "winter" entry. It is cleared after End in Hide, or when LevelComplete reports
        /// that the run is finished.
        /// </summary>
        Garden storyGarden;
        ResourceRequest request;

        bool showBirdCagePopup;

        public Dictionary<object, CardInfo> rewards = new Dictionary<object, CardInfo>();

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // A garden start event opens this dialog through the matching Show.
            Garden.onGardenStart.AddListener(Show);
            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);
            rectTransform.anchorMax = Vector2.right * 2f + Vector2.up;
            rectTransform.anchorMin = Vector2.right;
        }

        void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            // When hasBang is set, the panel is shortened by 7 units and shifted up by 3.5.
            // Otherwise both values are reset, so repeated calls never accumulate.
            if (screenSettings.hasBang)
            {
                rectTransform.sizeDelta = Vector2.up * -7f;
                rectTransform.anchoredPosition = Vector2.up * 3.5f;
            }
            else
            {
                rectTransform.sizeDelta = Vector2.zero;
                rectTransform.anchoredPosition = Vector2.zero;
            }
        }

        protected override void OnShadeClick() { }

        /// <summary>
        /// Stores the garden before calling Show. If the dialog is not closed, Show returns early,
        /// but the stored garden has still been replaced.
        /// </summary>
        public void Show(Garden garden)
        {
            storyGarden = garden;
            Show();
        }

        protected override void OnNavigation(GameObject view)
        {
            if (view != gameObject) return;
            // Navigation is refused while the game shows popup content.
            if (game.popup.HasContent)
                Game.Navigation.Blocked();
            else
                base.OnNavigation(view);
        }

        public override void Show()
        {
            // Ignored unless fully closed, so a second load never starts during opening or
            // closing.
            if (state != DialogState.CLOSED) return;

            showBirdCagePopup = false;
            gameObject.SetActive(true);

            request = Resources.LoadAsync<GameObject>("GameGardenWinter");

            OnShowStart();
            StartCoroutine(WaitForLoad());
        }

        IEnumerator WaitForLoad()
        {
            // One frame passes before the first poll, then the loop checks once per frame.
            yield return null;
            while (!request.isDone)
            {
                yield return null;
            }

            if (game == null)
            {
                // This local name hides the component's own gameObject property inside this block.
                GameObject gameObject = request.asset as GameObject;
                // Clones the prefab and takes the winter GameGarden component from the copy.
                game = Instantiate(gameObject).GetComponent<VelmeRel.Game.GardenWinter.GameGarden>();
                game.cameraFront = dialogCanvas.dialogCamera;
                // Parents the game under the dialog, resets its local pose, and stretches its
                // anchors to (0,0)-(1,1) with zero size delta so it fills the panel.
                game.transform.SetParent(transform);
                (game.transform as RectTransform).anchoredPosition = default(Vector2);
                game.transform.localRotation = Quaternion.identity;
                game.transform.localScale = Vector3.one;

                (game.transform as RectTransform).anchorMax = Vector2.right + Vector2.up;
                (game.transform as RectTransform).anchorMin = Vector2.right * 0f + Vector2.up * 0f;
                (game.transform as RectTransform).sizeDelta = Vector2.zero;

                // Listeners are attached before Init, so events raised during Init are handled.
                game.OnClose.AddListener(OnClose);
                game.OnReward.AddListener(OnReward);
                game.OnRewardDestroy.AddListener(OnRewardDestroy);
                game.OnSpendGems.AddListener(OnSpendGems);
                game.OnStory.AddListener(OnStory);
                game.OnAnalytics.AddListener(OnSendEvent);
                game.OnPackEvent.AddListener(OnPackEvent);
                game.OnLevelCompleted.AddListener(OnLevelCompleted);
                game.OnCharactersUnlock.AddListener(OnEssenceUnlock);

                // Without a story garden, null is passed to FromJson.
                string saveGame = storyGarden?.Start();
                var save = VelmeRel.Game.GardenWinter.GardenSaveGame.FromJson(saveGame);
                // An empty group id is turned into null, so it compares equal to a null GroupId
                // below.
                if (save != null && string.IsNullOrEmpty(save.groupId))
                    save.groupId = null;

                var settings = VelmeRel.Game.GardenWinter.GardenSettings.ParseJson(GlobalSettings.GetString("gardenWinterSettings"));

                // Progress saved for a different group is dropped and the game starts fresh. For
                // example, a save for group A opened for group B gives Init a null save.
                if (save != null && save.groupId != storyGarden.GroupId)
                    save = null;

                // Passes the story garden's group id, or null when there is none.
                game.Init(save, storyGarden != null ? storyGarden.GroupId : null, false,
                    settings);
            }
            // Kills tweens, such as an unfinished hide, before sliding in over 0.5 s. OnShowEnd
            // runs when the min-anchor tween completes.
            rectTransform.DOKill();
            rectTransform.DOAnchorMax(Vector2.one, 0.5f);
            rectTransform.DOAnchorMin(Vector2.zero, 0.5f).OnComplete(OnShowEnd);


            AudioController.PlayMusic("ambient_winter");
            // OnHideEnd stops the chimes started here.
            AudioController.Play("ambient_winter_chimes");
        }

        protected override void OnShowStart()
        {
            base.OnShowStart();
            rewards.Clear();
        }

        protected override void OnShowEnd()
        {
            base.OnShowEnd();
            // If no game was built, the dialog closes right after opening.
            if (game != null)
                game.OnShow();
            else
                OnClose();
        }

        void OnClose()
        {
            Hide();
        }

        /// <summary>
        /// Opens the card for the reward's type and rarity, records it for AnimateRewards and hands
        /// its view to callback. Add throws if the same data object is recorded twice.
        /// </summary>
        void OnReward(VelmeRel.Game.GardenWinter.GardenRewardType type, VelmeRel.Game.GardenWinter.GardenRewardRarity rarity, UnityAction<GameObject> callback)
        {
            Debug.Log("OnReward");
            var card = GardenHelper.GetCard(type, rarity);
            var data = GardenHelper.OpenCardFromPlay(card);
            var go = GardenHelper.GetCardView(data, card, transform);
            rewards.Add(data, card);

            callback?.Invoke(go);
        }

        void OnRewardDestroy(GameObject go)
        {
            if (go == null)
                return;
            // Returns the view to the "views" pool. Any exception is caught and dropped.
            try
            {
                PathologicalGames.PoolManager.Pools["views"].Despawn(go.transform);
            }
            catch { }
        }

        void OnSpendGems(int amount, string reason, string context, UnityAction<bool> callback)
        {
            // Amounts above the confirm threshold need confirmation first, and declining reports
            // false.
            if (amount > GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD))
                ConfirmationView.instance.Show(
                    delegate (bool spend)
                    {
                        if (spend)
                            DoSpendGems(amount, reason, context, callback);
                        else
                            callback?.Invoke(false);
                    },
                    delegate ()
                    {
                        return amount;
                    });
            else
                DoSpendGems(amount, reason, context, callback);


        }

        /// <summary>
        /// When gems are short, callback receives false right away. The missing-resource view's
        /// callback then retries with the same arguments, which can call it a second time.
        /// </summary>
        void DoSpendGems(int amount, string reason, string context, UnityAction<bool> callback)
        {
            var success = false;
            var model = new Data.ItemModifier();
            model.Item = Collection.GetObject<Resource>("resource_gem");
            model.Current = -amount;

            if (ShopManager.instance.CanPay(model))
            {
                ShopManager.instance.TryToPay(model, reason, context);
                success = true;
            }
            else
            {
                var info = MissingManager.instance.Buy(model);
                info.callback = delegate ()
                {
                    DoSpendGems(amount, reason, context, callback);
                };
                MissingView.instance.Show(info);
            }

            callback?.Invoke(success);
        }

        void OnStory(string storyId)
        {
            Forage forage = null;
            forage = Collection.GetObject<Forage>("forage_tinker_garden");
            StoryManager.CreateStory(storyId, forage, null, 1f, false);
        }

        void OnPackEvent()
        {
            CardPackView.instance.Show();
        }

        void OnCageUnlock()
        {
            Labor cage = Collection.GetObject<Labor>("bird_cage");

            cage.Unlock();


            Game.LaborView.Refresh();
            Game.LaborView.Select(cage);
            Game.LaborView.Focus(cage);

            showBirdCagePopup = true;
        }

        void OnEssenceUnlock()
        {
            Collection.World.UseEssence = true;
            Game.ShopView.Refresh();
        }

        void OnSendEvent(string ID, Dictionary<string, object> DATA)
        {
            AnalyticsManager.SendEvent(ID, DATA);
        }

        public override void Hide()
        {
            // Ignored while the dialog is closed or already closing.
            if (state == DialogState.CLOSED || state == DialogState.CLOSING)
                return;

            OnHideStart();

            float time = 0.5f;
            rectTransform.DOKill();
            rectTransform.DOAnchorMax(Vector2.right * 2f + Vector2.up, time);
            rectTransform.DOAnchorMin(Vector2.right, time).OnComplete(OnHideEnd);

            // The snapshot is taken before OnHideEnd destroys the game. With a story garden, the
            // data goes to End and the reference is cleared, so the next visit has none unless
            // Show(Garden) sets one.
            VelmeRel.Game.GardenWinter.GardenSaveGame garden = FetchSaveGame();
            if (garden != null)
            {
                if (storyGarden != null)
                {
                    storyGarden.End(garden.ToJson(), false);
                    storyGarden = null;
                }
                else
                    Collection.SaveGardenData("winter", garden.ToJson());
            }

            Game.Instance.ScheduleAutoSave();

            AnimateRewards();
        }

        public VelmeRel.Game.GardenWinter.GardenSaveGame FetchSaveGame()
        {
            // Null while no game is loaded.
            if (game != null)
                return game.GetSaveGame();

            return null;
        }

        /// <summary>
        /// Without a story garden, every completed level is saved under "winter" and an autosave is
        /// scheduled. With one, the data goes to LevelComplete. When that returns true, storyGarden
        /// is cleared before Hide, so Hide's own save goes to the "winter" entry instead of End.
        /// </summary>
        public void OnLevelCompleted(bool isLastLevel)
        {
            VelmeRel.Game.GardenWinter.GardenSaveGame garden = FetchSaveGame();

            if (garden != null)
            {
                if (storyGarden == null)
                {
                    Collection.SaveGardenData("winter", garden.ToJson());
                    Game.Instance.ScheduleAutoSave();
                }
                else
                {
                    if (storyGarden.LevelComplete(garden.ToJson(), isLastLevel))
                    {
                        storyGarden = null;
                        Hide();
                    }
                }
            }
        }

        protected override void OnHideEnd()
        {
            if (game != null)
            {
                // Tears down and destroys the game, unloads assets no longer referenced and forces
                // a garbage collection.
                game.Destroy();
                game.gameObject.SetActive(false);
                GameObject.Destroy(game.gameObject);
                game = null;
                Resources.UnloadUnusedAssets();
            }

            System.GC.Collect();
            base.OnHideEnd();

            // Stops the chimes that Show started, then restores the playlist.
            AudioController.Stop("ambient_winter_chimes");
            AudioController.PlayMusicPlaylist();

            if (showBirdCagePopup)
            {
                BirdCageInfoView.instance.Show();
            }
        }

        void AnimateRewards()
        {
            List<Bird> birdRewards = new List<Bird>();
            bool essenceRewards = false; ;

            // Only Essence and Bird cards are used, and a key that is not a Bird adds null to the
            // list.
            foreach (KeyValuePair<object, CardInfo> entry in rewards)
            {
                switch (entry.Value.cardType)
                {
                    case CardType.Essence:
                        essenceRewards = true;
                        break;

                    case CardType.Bird:
                        Bird bird = entry.Key as Bird;
                        birdRewards.Add(bird);
                        break;
                }
            }

            rewards.Clear();

            // Runs even when the bird list is empty.
            Game.PeopleView.AnimateBirds(birdRewards, 1f);

            if (essenceRewards)
            {
                var essence = Collection.GetObject<Resource>("resource_essence");
                // Animates the essence icon from the garden button to the people button's
                // animation target.
                AnimationSequence.AnimateIcon(essence, GardenButton.instance.rectTransform,
                    PeopleButton.instance.AnimationTarget, 5,
                    1.5f, 1.5f);
            }
        }

        protected override void OnDestroy()
        {
            // Destroys a still-loaded game along with the dialog.
            if (game != null)
            {
                game.Destroy();
                game = null;
                Resources.UnloadUnusedAssets();
            }
            base.OnDestroy();
        }

        public void Save()
        {
            // Nothing is written while no game is loaded.
            VelmeRel.Game.GardenWinter.GardenSaveGame garden = FetchSaveGame();
            if (garden != null)
            {
                // With an active story garden, the data goes to its Save. Otherwise it goes to the
                // "winter" entry.
                if (storyGarden != null)
                {
                    storyGarden.Save(garden.ToJson());
                }
                else
                    Collection.SaveGardenData("winter", garden.ToJson());
            }
        }
    }
}
