/*
 * Runs the main game scene: it wires the scene's panel views into static accessors, loads them,
 * waits for a server-time check and then starts a one-second production tick, and handles dragging
 * person cards onto the four work panels. Begin must run after Awake; it loads every view,
 * registers listeners, sets isLoaded and starts ServerTimeEnforcer, which calls ContinueGame to
 * set isReady and start the tick loop. The static flags isSaving, isReady and isLoaded gate
 * ticking, saving and input across methods. Saving has two paths: a blocking Save on quit or
 * pause, and SaveAsync, which Update triggers after ScheduleAutoSave and which serializes on a
 * worker thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DorneVo;
using DG.Tweening;
using CielaSpike;

namespace DriftwoodIsland
{
    [Serializable]
    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Public identifiers set from outside; nothing in this class reads them.
        /// </summary>
        public string userId = null;
        public string sessionId = null;
        private string _playfabId = null;
        public string PlayfabId
        {
            get
            {
                return _playfabId;
            }
            // Each assignment is also written to PlayerPrefs under "playfabId", so the value
            // survives restarts without a separate save step.
            set
            {
                _playfabId = value;
                PlayerPrefs.SetString("playfabId", _playfabId);
            }
        }
        public bool CampViewEnabled = false;
        
        /// <summary>
        /// Set in Awake; every static view accessor below reads through it, so they work only after
        /// this component has woken.
        /// </summary>
        private static Game instance;
        public static Game Instance { get { return instance; } }

        /// <summary>
        /// Invoked with true when the game becomes ready or server time is ignored, and with false
        /// when reachability changes force a new time check.
        /// </summary>
        public static GameChangedEvent OnGameChanged = new GameChangedEvent();
        /// <summary>
        /// Static, so these flags persist across scene reloads; Awake resets isReady and isLoaded
        /// for that reason.
        /// </summary>
        private static bool isSaving = false;
        private static bool isReady = false;
        private static bool isLoaded = false;

        [SerializeField]
        private RectTransform main;
        [SerializeField]
        private PartsListView   partsView;
        [SerializeField]
        private ExploreMapView  exploreView;
        [SerializeField]
        private ForageDialView  forageView;
        [SerializeField]
        private BuildDialView   buildView;
        [SerializeField]
        private LaborDialView  laborView;
        [SerializeField]
        private ResourceListView resourcesView;
        [SerializeField]
        private BubbleManagerView bubbleView;
        [SerializeField]
        private PeopleView peopleView;
        [SerializeField]
        private CampView campView;
        [SerializeField]
        private ShopView shopView;
        [SerializeField]
        private PopupManagerView popupView;
        [SerializeField]
        private RehabView rehabView;
        [SerializeField]
        private Tutorial.TutorialView tutorialView;
        [SerializeField]
        private DialogNewCharacterUnlocked dialogNewCharacterUnlocked;
        /// <summary>
        /// Pointer positions in the card's parent space: start is the grab offset recorded on
        /// press, current is the latest pointer point during drag.
        /// </summary>
        private Vector2 start;
        private Vector2 current;

        /// <summary>
        /// Stamped when a save starts; SaveAsync uses it to clear an isSaving flag that has stayed
        /// set for more than 3 seconds.
        /// </summary>
        private DateTime lastSavedTime = DateTime.UtcNow;

        public static RectTransform MainView { get { return instance.main; } }
        public static PartsListView PartsView { get { return instance.partsView; } }
        public static ExploreMapView ExploreView { get { return instance.exploreView; } }
        public static ForageDialView ForageView { get { return instance.forageView; } }
        public static BuildDialView BuildView { get { return instance.buildView; } }
        public static LaborDialView LaborView { get { return instance.laborView; } }
        public static ResourceListView ResourcesView { get { return instance.resourcesView; } }
        public static BubbleManagerView BubbleView { get { return instance.bubbleView; } }
        public static PeopleView PeopleView { get { return instance.peopleView; } }
        public static CampView CampView { get { return instance.campView; } }
        public static ShopView ShopView { get { return instance.shopView; } }
        public static PopupManagerView PopupView { get { return instance.popupView; } }
        public static RehabView RehabView { get { return instance.rehabView; } }
        public static Tutorial.TutorialView Tutorial { get { return instance.tutorialView; } }
        public static GameNavigation Navigation { get { return GameNavigation.Instance; } }
        public static DialogNewCharacterUnlocked DialogNewCharacterUnlocked { get { return instance.dialogNewCharacterUnlocked; } }
        /// <summary>
        /// Returns the cookbook version tag, with an empty string turned into null so callers test
        /// only for null.
        /// </summary>
        public string Tag
        {
            get
            {
                if (!string.IsNullOrEmpty(DriftwoodIsland.Data.Collection.GameData.CookBookVersion.Tag))
                    return DriftwoodIsland.Data.Collection.GameData.CookBookVersion.Tag;
                else
                    return null;
            }
        }
        public static bool IsSaving { get { return isSaving; } }
        /// <summary>
        /// True only after Begin has loaded the views and ContinueGame has finished the server-time
        /// step; pausing sets isReady back to false.
        /// </summary>
        public static bool IsReady { get { return isLoaded && isReady; } }
        public static bool IsLoaded { get { return isLoaded; } }

        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private DialogCanvas dialogCanvas;
        public DialogCanvas DialogCanvas
        {
            get
            {
                return dialogCanvas;
            }
        }
        private Camera _currentCamera;
        /// <summary>
        /// Falls back to mainCamera while no other camera has been set.
        /// </summary>
        public Camera CurrentCamera
        {
            get
            {
                if (_currentCamera == null) return mainCamera;
                else return _currentCamera;
            }
            // Disables whichever camera is active now, then enables the new one; assigning null
            // returns control to mainCamera. The dialog canvas is told to update because its
            // visibility depends on the active camera.
            set
            {
                if (_currentCamera != null) _currentCamera.enabled = false;
                else mainCamera.enabled = false;
                _currentCamera = (value == null ? mainCamera : value);
                _currentCamera.enabled = true;
                dialogCanvas.UpdateVisibility();
            }
        }

        /// <summary>
        /// Minimum distance, in world units, between the people panel and a dragged card before the
        /// drag counts as pointing at a work panel.
        /// </summary>
        [Header("People Assignment Settings")]
        [SerializeField]
        private float dragThreshold = 50.0f;

        [SerializeField]
        private CampViewReminderController campViewReminderController;
        [SerializeField]
        private GameObject closeCampViewButton;

        /// <summary>
        /// dragCard is the card under the finger or still easing home; dragEase switches LateUpdate
        /// from recording samples to easing the card back; peopleScale is the scale a card tweens
        /// to when picked up.
        /// </summary>
        private PersonView dragCard = null;
        private bool dragEase = false;
        private float peopleScale = 1.0f;
        /// <summary>
        /// One recorded card position with the realtime clock value, used to estimate release
        /// velocity.
        /// </summary>
        struct PositionTime
        {
            public Vector3 position;
            public float   time;
        }

        /// <summary>
        /// Resets the static ready flags, since a reload of this scene keeps the old values, then
        /// sets the singleton and global tween, screen and quality settings.
        /// </summary>
        public void Awake() {
            isReady = false;
            isLoaded = false;
            lastSavedTime = DateTime.UtcNow;

            instance = this;
            Localization.Init();
            targetFPS = TargetFPS.LOW;
            // DOTween with recycling and safe mode on and verbose logging.
            DOTween.Init(true, true, LogBehaviour.Verbose);
            DOTween.defaultEaseOvershootOrAmplitude = 1.2f;
            Screen.sleepTimeout = (int)SleepTimeout.SystemSetting;
            // Reachability changes restart the server-time check through
            // HandleInternetReachability.
            Hourglass.onInternetReachabiliyChange.AddListener(HandleInternetReachability);
            Screen.fullScreen = true;
        }

        /// <summary>
        /// LOW selects quality level 0 and HIGH level 1; the false argument skips Unity's expensive
        /// quality changes. Drags raise it to HIGH and every drag end sets it back to LOW.
        /// </summary>
        public TargetFPS targetFPS
        {
            get { return this._targetFPS; }
            set
            {
                this._targetFPS = value;
                switch (this._targetFPS)
                {
                    case TargetFPS.LOW:
                        QualitySettings.SetQualityLevel(0, false);
                        break;

                    case TargetFPS.HIGH:
                        QualitySettings.SetQualityLevel(1, false);
                        break;
                }
            }
        }
        private TargetFPS _targetFPS = TargetFPS.LOW;

        /// <summary>
        /// Ratio of the rounded screen-to-view scale to the exact scale. Example: Screen.width 1000
        /// with main 720 wide gives scale 1.389, rounded to 1, so the result is 1/1.389 = 0.72.
        /// Returns 1 before any instance exists.
        /// </summary>
        public static float viewScaleCorrection
        {
            get
            {
                if (instance == null) return 1;
                float scale = Screen.width / instance.main.sizeDelta.x;
                var fixedScale = Mathf.Round(scale);
                var offset = fixedScale / scale;
                return offset;
            }
        }

        /// <summary>
        /// Recent dragged-card positions, filled once per frame by LateUpdate and capped at 10 by
        /// AddSample; OnPeopleUp derives the throw velocity from its first and last entries.
        /// </summary>
        LinkedList<Game.PositionTime> samples = new LinkedList<Game.PositionTime>();

        /// <summary>
        /// Entry point after the scene is set up; order matters because the views must be loaded
        /// and listeners registered before isLoaded lets Update and the time check proceed.
        /// </summary>
        public void Begin() {
            Debug.Log("Game Start");

            AchievementManager.Init();
            Load();
            RegisterListeners();

            Notifications.CancelAllLocalNotifications();
            Notifications.ClearAllNotifications();

            AudioController.PlayMusicPlaylist();

            isLoaded = true;

            // Replaces any time check already started, for example by a reachability change before
            // Begin, so only one enforcer coroutine runs.
            if (serverTimeEnforcer != null)
            {
                StopCoroutine(serverTimeEnforcer);
                serverTimeEnforcer = null;
            }

            serverTimeEnforcer = StartCoroutine(ServerTimeEnforcer());
        }

        /// <summary>
        /// Runs when ServerTimeEnforcer ends, both at start and after each resume. The Tick
        /// listener added here is removed again in OnApplicationPause. isReady is set before
        /// OnGameChanged and Refresh so listeners see a ready game, and the loader is hidden last.
        /// </summary>
        private void ContinueGame()
        {
            PeopleView.OnPeopleCleared.AddListener(Tick);
            Work.InitLabor();
            StopUpdates();
            StartUpdates();
            isReady = true;
            OnGameChanged.Invoke(true);
            Refresh();

            Loader.Hide();
        }

        /// <summary>
        /// Loads the managers first, then each view, with the parts view last.
        /// </summary>
        private void Load() {
            ShopManager.instance.Load();
            LogbookView.instance.Load();
            BuildManager.Instance.Load();
            resourcesView.Load();
            peopleView.Load();
            exploreView.Load();
            forageView.Load();
            buildView.Load();
            laborView.Load();
            campView.Load();
            shopView.Load();
            rehabView.Load();

            partsView.Load();
        }

        /// <summary>
        /// Hooks card press, drag, release and switch events to the drag handlers below, plus the
        /// people-cleared reminder and back navigation.
        /// </summary>
        private void RegisterListeners() {
            peopleView.onDown.AddListener(OnPeopleDown);
            peopleView.onUp.AddListener(OnPeopleUp);
            peopleView.onDrag.AddListener(OnPeopleDrag);
            peopleView.onPersonChange.AddListener(OnPeopleChange);
            peopleView.OnPeopleCleared.AddListener(OnPeopleCleared);
            Navigation.onBack.AddListener(OnNavigation);
        }

        public void NewGame(GameData gameData)
        {
        }

        public void TestNavigation()
        {
            Navigation.Back();
        }

        /// <summary>
        /// Once the navigation stack is empty, refreshes the people panel's top card so it reflects
        /// changes made in the closed screens.
        /// </summary>
        protected void OnNavigation(GameObject view)
        {
            if(Navigation.Count == 0 && peopleView.topView != null)
            {
                peopleView.topView.Refresh();
            }
        }

        /// <summary>
        /// Starts a card drag: cancels any card still being dragged, records the grab offset,
        /// scales the card up, reveals the panel titles and clears bubbles. Example: pointer at
        /// (120,40) over a card at (100,0) gives start (20,40); a later pointer at (220,90) places
        /// the card at (200,50).
        /// </summary>
        private void OnPeopleDown(PointerEventData data, PersonView VIEW) {
            if(VIEW == null) return;

            VIEW.dragVelocity = Vector3.zero;

            if(dragCard != null) {
                CancelDrag();
            }

            // Raised for smoother motion while dragging; CancelDrag, OnPeopleDrop and LateUpdate
            // drop it back.
            targetFPS = TargetFPS.HIGH;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(VIEW.transform.parent as RectTransform, data.position, Camera.allCameras[0], out start);
            start -= (Vector2)VIEW.transform.localPosition;

            ClearSamples();

            dragEase = false;
            // Kills running tweens on the card so the pick-up scale does not fight an earlier
            // tween.
            VIEW.transform.DOKill();
            VIEW.transform.DOScale(new Vector3(peopleScale, peopleScale, 1.0f), 0.3f).SetEase(Ease.InOutBack);
            // The bottom card stays shown until the drop completes or the card has eased home.
            peopleView.ShowBottomCard = true;

            (forageView.HandleView as ForageHandleView).ShowHandleTitle();
            (exploreView.HandleView as ExploreHandleView).ShowHandleTitle();
            (buildView.HandleView as BuildHandleView).ShowHandleTitle();
            (laborView.HandleView as LaborHandleView).ShowHandleTitle();
            BubbleView.RemoveAllBubbles();

            dragCard = VIEW;
        }

        /// <summary>
        /// Moves the card with the pointer while keeping the grab offset, then picks a target panel
        /// from the direction between the people panel and the card and highlights only that
        /// panel's handle.
        /// </summary>
        private void OnPeopleDrag(PointerEventData data, PersonView VIEW) {
            if(VIEW == null) return;
            // Converts through the parent of the people panel's current view, while OnPeopleDown
            // uses the dragged card's own parent.
            RectTransformUtility.ScreenPointToLocalPointInRectangle((peopleView.CurrentView).transform.parent as RectTransform, data.position, Camera.allCameras[0], out current);
            VIEW.transform.localPosition = (current - start);

            Transform t = VIEW.transform;

            float dist = Vector3.Distance(peopleView.transform.position, t.position);

            if(dist >= dragThreshold) {

                var rect = (this.peopleView.canvas.transform as RectTransform).rect;
                // posAngle sets the sector widths. With posAngle 40, Explore matches within 50° of
                // -90, Forage within 40° of 0, Labor within 40° of 180 and Build within 50° of 90,
                // which together span 360°.
                float posAngle = Mathf.Atan2(peopleView.transform.position.y + rect.height, peopleView.transform.position.x + rect.width) * Mathf.Rad2Deg;


                // Angle of the vector from the card to the panel centre: a card above the centre
                // gives about -90 (Explore), one to the left about 0 (Forage), one to the right
                // 180 (Labor), and one below 90 (Build). OnPeopleUp uses the same tests, so the
                // highlight matches where a drop would land.
                float angle = Mathf.Atan2(peopleView.transform.position.y - t.position.y, peopleView.transform.position.x - t.position.x) * Mathf.Rad2Deg;

                if(Mathf.Abs(Mathf.DeltaAngle(angle, -90.0f)) < (90 - posAngle)) {
                    VIEW.SetPotentialDrop(ExploreView.CurrentModel);
                    ExploreView.HandleView.OnPersonCardHover(VIEW.CharacterView.Person);
                    BuildView.HandleView.OnPersonCardHover(null);
                    ForageView.HandleView.OnPersonCardHover(null);
                    LaborView.HandleView.OnPersonCardHover(null);
                    

                } else if(Mathf.Abs(Mathf.DeltaAngle(angle, 0)) <= posAngle ) {
                    VIEW.SetPotentialDrop(ForageView.CurrentModel);
                    ForageView.HandleView.OnPersonCardHover(VIEW.CharacterView.Person);
                    ExploreView.HandleView.OnPersonCardHover(null);
                    BuildView.HandleView.OnPersonCardHover(null);
                    LaborView.HandleView.OnPersonCardHover(null);
                } else if(Mathf.Abs(Mathf.DeltaAngle(angle, 180)) <= posAngle ) {
                    VIEW.SetPotentialDrop(LaborView.CurrentModel);
                    ExploreView.HandleView.OnPersonCardHover(null);
                    BuildView.HandleView.OnPersonCardHover(null);
                    ForageView.HandleView.OnPersonCardHover(null);
                    LaborView.HandleView.OnPersonCardHover(VIEW.CharacterView.Person);
                } else if(Mathf.Abs(Mathf.DeltaAngle(angle, 90.0f)) < (90 - posAngle)) {
                    VIEW.SetPotentialDrop(BuildView.CurrentModel);
                    BuildView.HandleView.OnPersonCardHover(VIEW.CharacterView.Person);
                    ExploreView.HandleView.OnPersonCardHover(null);
                    ForageView.HandleView.OnPersonCardHover(null);
                    LaborView.HandleView.OnPersonCardHover(null);
                } else {
                    VIEW.SetPotentialDrop(null);
                    ExploreView.HandleView.OnPersonCardHover(null);
                    BuildView.HandleView.OnPersonCardHover(null);
                    ForageView.HandleView.OnPersonCardHover(null);
                    LaborView.HandleView.OnPersonCardHover(null);
                }
            } else {
                VIEW.SetPotentialDrop(null);
                ExploreView.HandleView.OnPersonCardHover(null);
                BuildView.HandleView.OnPersonCardHover(null);
                ForageView.HandleView.OnPersonCardHover(null);
                LaborView.HandleView.OnPersonCardHover(null);
            }
        }

        /// <summary>
        /// A switch to another card ends the current drag so only one card is ever dragged.
        /// </summary>
        private void OnPeopleChange(PointerEventData data, PersonView VIEW) {
            if(dragCard != null && dragCard != VIEW) {
                CancelDrag();
            }
        }

        private void OnPeopleCleared()
        {
            campViewReminderController.ShowReminder();
        }

        /// <summary>
        /// Snaps the dragged card straight back to its slot with no easing and restores the people
        /// controls to the top of the draw order.
        /// </summary>
        private void CancelDrag() {
            dragEase = false;
            if(dragCard != null) {
                dragCard.SetPotentialDrop(null);
                dragCard.transform.localPosition = Vector3.zero;
                peopleView.groupControls.transform.SetAsLastSibling();
                dragCard = null;
            }
            ClearSamples();

            targetFPS = TargetFPS.LOW;
        }

        /// <summary>
        /// Ends a drag: clears highlights and titles, tweens the scale back, then tries to assign
        /// the current person to the panel the card points at, using the same angle sectors as
        /// OnPeopleDrag.
        /// </summary>
        private void OnPeopleUp(PointerEventData data, PersonView VIEW) {
            if(VIEW == null) return;

            Transform t = VIEW.transform;
            VIEW.SetPotentialDrop(null);
            
            (forageView.HandleView as ForageHandleView).HideHandleTitle();
            (exploreView.HandleView as ExploreHandleView).HideHandleTitle();
            (buildView.HandleView as BuildHandleView).HideHandleTitle();
            (laborView.HandleView as LaborHandleView).HideHandleTitle();
            ExploreView.HandleView.OnPersonCardHover(null);
            BuildView.HandleView.OnPersonCardHover(null);
            ForageView.HandleView.OnPersonCardHover(null);
            LaborView.HandleView.OnPersonCardHover(null);

            dragEase = false;
            t.DOKill();
            t.DOScale(Vector3.one, 0.3f).SetEase(Ease.InOutBack);

            bool success = false;
            
            float dist = Vector3.Distance(peopleView.transform.position, t.position);

            // Drops closer than dragThreshold never assign, so success stays false and the card
            // eases back.
            if(dist >= dragThreshold) {
                var rect = (this.peopleView.canvas.transform as RectTransform).rect;                
                float posAngle = Mathf.Atan2(peopleView.transform.position.y + rect.height, peopleView.transform.position.x + rect.width) * Mathf.Rad2Deg;
                float angle = Mathf.Atan2(peopleView.transform.position.y - t.position.y, peopleView.transform.position.x - t.position.x) * Mathf.Rad2Deg;

                if(Mathf.Abs(Mathf.DeltaAngle(angle, -90.0f)) < (90 - posAngle)) {
                    // CanAssign is checked first; DOComplete finishes the scale tween at once so
                    // the card is at full size before Assign runs.
                    success = LocationManager<Explore>.Instance.CanAssign(ExploreView.CurrentModel, PeopleView.CurrentModel);
                    if(success) {
                        t.DOComplete();
                        LocationManager<Explore>.Instance.Assign(ExploreView.CurrentModel, PeopleView.CurrentModel);
                    }
                } else if(Mathf.Abs(Mathf.DeltaAngle(angle, 0.0f)) <= posAngle) {
                    success = ForageManager.Instance.CanAssign(ForageView.CurrentModel, PeopleView.CurrentModel);
                    if(success) {
                        t.DOComplete();
                        ForageManager.Instance.Assign(ForageView.CurrentModel, PeopleView.CurrentModel);
                    }
                } else if(Mathf.Abs(Mathf.DeltaAngle(angle, 180.0f)) <= posAngle) {
                    success = LaborManager.Instance.CanAssign(LaborView.CurrentModel, PeopleView.CurrentModel);
                    if(success) {
                        t.DOComplete();
                        LaborManager.Instance.Assign(LaborView.CurrentModel, PeopleView.CurrentModel);
                    }
                }else if(Mathf.Abs(Mathf.DeltaAngle(angle, 90.0f)) < (90 - posAngle)) {
                    success = BuildManager.Instance.CanAssign(BuildView.CurrentModel, PeopleView.CurrentModel);
                    if(success) {
                        t.DOComplete();
                        BuildManager.Instance.Assign(BuildView.CurrentModel, PeopleView.CurrentModel);
                    }
                }
            }

            // Throw velocity is (last - first) / elapsed time, boosted by 1.2. Example: 100 units
            // over 0.2 s gives 500 per second, stored as 600. With fewer than two samples it is
            // zero.
            if(samples.Count < 2) {
                VIEW.dragVelocity = Vector3.zero;
            } else {
                var v = samples.Last.Value.position - samples.First.Value.position;
                v /= (samples.Last.Value.time - samples.First.Value.time);
                VIEW.dragVelocity = v * 1.2f;
            }

            // A failed drop leaves dragCard set and sets dragEase, so LateUpdate glides the card
            // home starting from the throw velocity; a success hands off to OnPeopleDrop.
            if(!success) {
                dragEase = true;
                t.DOKill();
                t.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f).SetEase(Ease.InOutBack);
            } else {
                dragEase = false;
                OnPeopleDrop();
            }
        }

        private void ClearSamples() {
            samples.Clear();
        }

        /// <summary>
        /// Stamps the position with realtime, which keeps counting even when Time.timeScale is 0,
        /// and drops the oldest entries beyond 10.
        /// </summary>
        private void AddSample(Vector3 pos) {
            var p = new Game.PositionTime();
            p.position = pos;
            p.time = Time.realtimeSinceStartup;
            samples.AddLast(p);
            while(samples.Count > 10)
                samples.RemoveFirst();
        }
        
        /// <summary>
        /// While a card is held, records one sample per frame. While easing, SmoothDamp pulls the
        /// card toward its slot over about 0.2 s, updating the card's dragVelocity in place; once
        /// the speed falls below 2 the card snaps to zero and the drag fully ends.
        /// </summary>
        private void LateUpdate() {

            if(dragCard == null) return;

            if(dragEase) {
                dragCard.transform.localPosition = Vector3.SmoothDamp(dragCard.transform.localPosition, Vector3.zero, ref dragCard.dragVelocity, 0.2f);
                
                if(dragCard.dragVelocity.magnitude < 2.0f) {
                    dragEase = false;
                    dragCard.transform.localPosition = Vector3.zero;
                    dragCard = null;
                    ClearSamples();
                    targetFPS = TargetFPS.LOW;
                    PeopleView.ShowBottomCard = false;
                }
            }
			else if (dragCard != null)
			{
				AddSample(dragCard.transform.localPosition);
			}
        }

        /// <summary>
        /// Finishes a successful drop without easing: clears dragCard and brings the current card
        /// and the group controls to the top of the draw order.
        /// </summary>
        private void OnPeopleDrop() {
            targetFPS = TargetFPS.LOW;
            dragCard = null;
            if(peopleView.CurrentView != null) {
                peopleView.CurrentView.transform.SetAsLastSibling();
            }
            peopleView.groupControls.transform.SetAsLastSibling();
            PeopleView.ShowBottomCard = false;
        }




        /// <summary>
        /// Active only when the tutorial view exists and the tutorial data is present and enabled.
        /// </summary>
        public bool IsTutorialActive { get { return Tutorial != null && DriftwoodIsland.Data.Collection.Tutorial != null && DriftwoodIsland.Data.Collection.Tutorial.Enabled; } }

        /// <summary>
        /// The four gates below allow everything while no tutorial is active: select, open and
        /// deploy return true and the must-select check returns false; otherwise the tutorial view
        /// decides.
        /// </summary>
        public bool TutorialCanSelect(string ID) {
            if(!IsTutorialActive) return true;
            return Tutorial.CanSelect(ID);
        }

        public bool TutorialMustSelectInGroup(string GROUP) {
            if(!IsTutorialActive) return false;
            return Tutorial.MustSelectInGroup(GROUP);
        }

        public bool TutorialCanOpen(string ID) {
            if(!IsTutorialActive) return true;
            return Tutorial.CanOpen(ID);
        }

        public bool TutorialCanDeploy(Location location, Person person) {
            if(!IsTutorialActive) return true;
            return Tutorial.CanDeploy(location, person);
        }

        #region Save/Load
        public void OnApplicationQuit()
        {
            Save(true);
        }

        /// <summary>
        /// A running check is left alone while Hourglass.CanCheck is true; otherwise the check
        /// restarts and listeners are told the game is not ready.
        /// </summary>
        private void HandleInternetReachability()
        {
            if (serverTimeEnforcer != null && Hourglass.CanCheck)
            {
                return;
            }

            if (serverTimeEnforcer != null)
            {
                StopCoroutine(serverTimeEnforcer);
                serverTimeEnforcer = null;
            }

            serverTimeEnforcer = StartCoroutine(ServerTimeEnforcer());
            OnGameChanged.Invoke(false);
        }

        private Coroutine serverTimeEnforcer = null;
        /// <summary>
        /// Waits, checking each frame, for the connection object, then settles the server time
        /// before calling ContinueGame. With a logged-in connection it requests the time, also
        /// requests title data once the game is loaded, and starts a 5-second fallback. With no
        /// login it calls EnforceServerTime with false and the current UTC time and continues at
        /// once.
        /// </summary>
        private IEnumerator ServerTimeEnforcer()
        {
            yield return new WaitUntil(() => SocialManager.GetConnection<TalrorixConnection>() != null);

            var connection = SocialManager.GetConnection<TalrorixConnection>();
           
            if (connection != null && connection.IsLoggedIn)
            {
                connection.GetTime();

                if(isLoaded)
                    connection.GetTitleData();

                StartCoroutine(StartInternetConnectionSkip(5));

                // Holds until the game is loaded and Hourglass reports a checked time, so
                // ContinueGame never runs before Begin has set isLoaded.
                yield return new WaitUntil(IsServerTimeChecked);

                // Cleared before ContinueGame so a later reachability change starts a fresh check
                // instead of keeping this finished one.
                serverTimeEnforcer = null;
                ContinueGame();
            }
            else
            {
				Hourglass.EnforceServerTime(false, DateTime.UtcNow);
                serverTimeEnforcer = null;
                ContinueGame();
            }

            yield return null;
        }

        /// <summary>
        /// Passes true to EnforceServerTime, where the other paths pass false, and reports the game
        /// as ready.
        /// </summary>
        private void IgnoreServerTime()
        {
            Hourglass.EnforceServerTime(true, DateTime.UtcNow);
            OnGameChanged.Invoke(true);
        }

        /// <summary>
        /// Makes IsReady false so Tick and SaveAsync stop until the next server-time check
        /// finishes.
        /// </summary>
        private void InvalidateServerTime()
        {
            isReady = false;
            Hourglass.Invalidate();
        }

        /// <summary>
        /// If the time is still unchecked when the wait ends, calls EnforceServerTime with false
        /// and the current time, the same call the offline path makes.
        /// </summary>
        private IEnumerator StartInternetConnectionSkip(int waitForSeconds = 5)
        {
            yield return new WaitForSeconds(waitForSeconds); // give internet connection waitForSeconds to succeed
            if (!IsServerTimeChecked())
            {
                Hourglass.EnforceServerTime(false, DateTime.UtcNow);
                yield break;
            }
        }

        private bool IsServerTimeChecked()
        {
            return IsLoaded && Hourglass.IsChecked;
        }

        /// <summary>
        /// On pause: unhooks Tick, invalidates the time so nothing ticks on a stale clock, saves
        /// with notifications registered and stops the tick loop. On resume: clears notifications,
        /// restarts the time check and the tick loop, and refocuses the explore map if ready.
        /// </summary>
        private void OnApplicationPause(bool pause) {
            if(pause) {
                PeopleView.OnPeopleCleared.RemoveListener(Tick);
                InvalidateServerTime();
                Save(pause);
            } else {
                if(Notifications.IsInited) {
                    Notifications.ClearAllNotifications();
                    Notifications.CancelAllLocalNotifications();
                }
            }

            if(pause)
                StopUpdates();
            else {
                if (serverTimeEnforcer != null)
                {
                    StopCoroutine(serverTimeEnforcer);
                }
                serverTimeEnforcer = StartCoroutine(ServerTimeEnforcer());
                StartUpdates();
            }

            if(!pause && IsReady && ExploreView.CurrentModel != null) {
                ExploreView.Focus(ExploreView.CurrentModel);
            }
        }

        /// <summary>
        /// Regaining focus recentres the explore map on its current location when the game is
        /// ready.
        /// </summary>
        void OnApplicationFocus(bool focusStatus)
        {
            if (focusStatus && IsReady && ExploreView.CurrentModel != null)
            {
                ExploreView.Focus(ExploreView.CurrentModel);
            }
        }
        
        /// <summary>
        /// Blocking save used on quit, pause and first login. Notifications are registered first,
        /// even if a save is already running. Nothing else happens unless pause is true and game
        /// data is loaded, so Save(false) has no effect.
        /// </summary>
        public void Save(bool pause) {
            if(pause && Notifications.IsInited)
                Notifications.RegisterNotifications();

            if(isSaving) return;

            if((pause) && Collection.IsGameDataLoaded) {
                isSaving = true;
                lastSavedTime = DateTime.UtcNow;

                // Each optional manager writes its own state before the game data is gathered, so
                // the snapshot includes it.
                if(DialogGarden.instance != null) {
                    DialogGarden.instance.Save();
                }

                if(DialogGardenWinter.instance != null) {
                    DialogGardenWinter.instance.Save();
                }

                if(PirateManager.instance != null) {
                    PirateManager.instance.Save();
                }

                if(HuntManager.instance != null) {
                    HuntManager.instance.Save();
                }

                if(DamselManager.instance != null) {
                    DamselManager.instance.Save();
                }

                if(LiveEventDispatcher.instance != null) {
                    LiveEventDispatcher.instance.Save();
                }
                
                byte[] byteData = null;

                DriftwoodIsland.Data.GameData gd = null;
                try
                {
                    gd = DriftwoodIsland.Data.Collection.GetGameData();
                }
                catch (Exception e)
                {
                    // Don't pummel the device about what could be a transient error
                    Debug.LogException(e);
                    gd = null;
                }

                // Invalid or missing data is not serialized, and a serialization failure leaves
                // byteData null, so SaveGame runs only with a non-empty payload.
                if (gd != null && Collection.SaveLoad.IsGameDataValid(gd))
                {
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                    {
                        Collection.Factory.BeforeSerialize(gd);

                        // could happen if serializing transform on not main thread
                        // can safely ignore the issue: see https://bugs.unity3d.com/issues/1202542
                        try
                        {
                            Collection.SaveLoad.Serializer.Serialize(stream, gd);
                            byteData = stream.ToArray();
                        }
                        catch
                        {
                            byteData = null;
                        }
                    }
                }
                
                if (byteData != null && byteData.Length > 0) {
                    Collection.SaveLoad.SaveGame(byteData);
                }

                // Reset whether or not anything was written, so a failed save does not block later
                // saves.
                isSaving = false;

                if (!string.IsNullOrEmpty(Collection.SaveLoad.errorMessage))
                {
                    Collection.SaveLoad.errorMessage = null;
                }
            }
        }

        /// <summary>
        /// Starts a background save if the game is loaded, ready, not already saving and the time
        /// is checked. A stale isSaving older than 3 seconds is cleared first. scheduleSaving is
        /// reset only when a save starts, so Update keeps retrying every frame until one can.
        /// </summary>
        private void SaveAsync() {
            if(isSaving) {
                if (DateTime.UtcNow.Subtract(lastSavedTime).TotalSeconds > 3)
                {
                    isSaving = false;
                }
            }

            if(!IsLoaded || !IsReady || IsSaving || !Hourglass.IsChecked) return;

            if(Collection.IsGameDataLoaded) {
                isSaving = true;
                lastSavedTime = DateTime.UtcNow;
                scheduleSaving = false;

                if(DialogGarden.instance != null) {
                    DialogGarden.instance.Save();
                }

                if(DialogGardenWinter.instance != null) {
                    DialogGardenWinter.instance.Save();
                }

                if(PirateManager.instance != null) {
                    PirateManager.instance.Save();
                }

                if(HuntManager.instance != null) {
                    HuntManager.instance.Save();
                }

                if(DamselManager.instance != null) {
                    DamselManager.instance.Save();
                }

                if(LiveEventDispatcher.instance != null) {
                    LiveEventDispatcher.instance.Save();
                }

                StartCoroutine(AsyncSaveCoroutine());
            }
        }

        /// <summary>
        /// Runs AsyncSaveTask on a worker thread and waits for it, then clears isSaving back on the
        /// main thread.
        /// </summary>
        IEnumerator AsyncSaveCoroutine()
        {
            lastSavedTime = DateTime.UtcNow;
            Task asyncTask;
            this.StartCoroutineAsync(AsyncSaveTask(), out asyncTask);
            yield return StartCoroutine(asyncTask.Wait());

            isSaving = false;

            if (!string.IsNullOrEmpty(Collection.SaveLoad.errorMessage))
            {
                string errorCallStack = string.IsNullOrEmpty(Collection.SaveLoad.errorStack) ? string.Empty : Collection.SaveLoad.errorStack;
            }
        }

        /// <summary>
        /// Same pipeline as Save, but the gathering, serializing and writing run off the main
        /// thread between the two thread switches; the bytes are also passed to Encode.
        /// </summary>
        IEnumerator AsyncSaveTask()
        {
            // need to run as fast as possible on not unity thread
            yield return Ninja.JumpBack;

            byte[] byteData = null;
            string encoded = null;
            DriftwoodIsland.Data.GameData gd = null;
            try
            {
                gd = DriftwoodIsland.Data.Collection.GetGameData();
            }
            catch (Exception)
            {
                // Don't pummel the device about what could be a transient error
                gd = null;
            }

            if (gd != null && Collection.SaveLoad.IsGameDataValid(gd))
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    Collection.Factory.BeforeSerialize(gd);

                    // could happen if serializing transform on not main thread
                    // can safely ignore the issue: see https://bugs.unity3d.com/issues/1202542
                    try
                    {
                        Collection.SaveLoad.Serializer.Serialize(stream, gd);
                        byteData = stream.ToArray();
                        encoded = Collection.SaveLoad.Encode(byteData);
                    }
                    catch (Exception)
                    {
                        byteData = null;
                    }
                }
            }

            if (byteData != null && byteData.Length > 0)
            {
                Collection.SaveLoad.SaveGame(byteData);
            }

            // return to unity thread
            yield return Ninja.JumpToUnity;

            yield return null;
        }

        /// <summary>
        /// Synchronous variant for an upload: serializes and saves like Save, then writes the bytes
        /// to a temporary file under the save path and passes its path to GHome.UploadSavedata. A
        /// failed file write is logged and the upload skipped.
        /// </summary>
        public void CNUploadTask()
        {
            Debug.Log("CNUploadTask");

            byte[] byteData = null;
            DriftwoodIsland.Data.GameData gd = null;

            try
            {
                gd = DriftwoodIsland.Data.Collection.GetGameData();
            }
            catch (Exception)
            {
                // Don't pummel the device about what could be a transient error
                gd = null;
            }

            if (gd != null && Collection.SaveLoad.IsGameDataValid(gd))
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    Collection.Factory.BeforeSerialize(gd);

                    // could happen if serializing transform on not main thread
                    // can safely ignore the issue: see https://bugs.unity3d.com/issues/1202542
                    try
                    {
                        Collection.SaveLoad.Serializer.Serialize(stream, gd);
                        byteData = stream.ToArray();
                    }
                    catch (Exception)
                    {
                        byteData = null;
                    }
                }
            }

            if (byteData != null && byteData.Length > 0)
            {
                Collection.SaveLoad.SaveGame(byteData);
            }

            if (byteData != null && byteData.Length > 0) {

                string tmpFile = Collection.SaveLoad.GetSaveGamePath("random.tmp");

                try
                {
                    File.WriteAllBytes(tmpFile, byteData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return;
                }

                GHome.UploadSavedata(tmpFile);
            }
        }

        private bool scheduleSaving = false;

        /// <summary>
        /// Only sets a flag; the save itself happens in Update through SaveAsync once the game is
        /// ready.
        /// </summary>
        public void ScheduleAutoSave()
        {
            scheduleSaving = true;
        }

        /// <summary>
        /// Switches save storage to another user id. An empty id or the current one is ignored.
        /// With no previous user the current data is saved straight under the new id; otherwise the
        /// Loader scene is reloaded.
        /// </summary>
        public void PreLoadGame(string userId) {
            if(string.IsNullOrEmpty(userId)) return;
            if(userId == Collection.SaveLoad.UserID) return;

            string lastUserId = Collection.SaveLoad.UserID;

            Collection.SaveLoad.UserID = userId;
            Collection.SaveLoad.Config.Prefix = userId;
            if(string.IsNullOrEmpty(lastUserId)) {
                Save(true);
            } else {
                SceneManager.LoadSceneAsync("Loader");
            }
        }
        #endregion

        /// <summary>
        /// Closes whichever of the four work panels are open, then waits one frame so callers
        /// chaining on this coroutine see the closed state.
        /// </summary>
        public static IEnumerator CloseToMain()
        {
            if(ExploreView.IsOpen) {
                ExploreView.Close();
            }
            if(BuildView.IsOpen) {
                BuildView.Close();
            }
            if(ForageView.IsOpen) {
                ForageView.Close();
            }
            if(LaborView.IsOpen) {
                LaborView.Close();
            }

            yield return null;
        }

        /// <summary>
        /// Redraws the main panels, called once the game becomes ready.
        /// </summary>
        public void Refresh()
        {
            ExploreView.Refresh();
            ForageView.Refresh();
            BuildView.Refresh();
            LaborView.Refresh();
            ResourcesView.Refresh();
            CampView.Refresh();
            ShopView.Refresh();
            RehabView.Refresh();
        }

        private void OnEnable() {}

        /// <summary>
        /// Stops any running loop first, so only one UpdateSeconds coroutine runs at a time.
        /// </summary>
        private void StartUpdates() {
            StopUpdates();
            StartCoroutine(_updateSeconds = UpdateSeconds());
        }

        private void StopUpdates() {
            if(_updateSeconds != null) {
                StopCoroutine(_updateSeconds);
                _updateSeconds = null;
            }
        }

        /// <summary>
        /// Ticking needs a ready game, no save in progress and a checked server time.
        /// </summary>
        private bool CheckIsReady() {
            return !IsSaving && IsReady && Hourglass.IsChecked;
        }

        /// <summary>
        /// One production step. When the people panel has pending sends, work is dispatched,
        /// ticked, reported to analytics and an autosave scheduled; otherwise only Work.Tick runs.
        /// Also called when the people panel clears.
        /// </summary>
        private void Tick() {
            if(!CheckIsReady()) {
                return;
            };

            bool shouldProduce = PeopleView.ShouldSend();
            shouldProduce &= CheckIsReady();
            if(shouldProduce){
                Work.SendAll();
				Work.Tick();
                AnalyticsManager.TasksStart();
                ScheduleAutoSave();
                PeopleView.ResetSend();
            }
            else if(Collection.GameData != null && IsReady && !IsSaving){
            	Work.Tick();
			}
        }

        private IEnumerator _updateSeconds = null;
        /// <summary>
        /// Applies offline production once, then loops: wait until ready, tick, wait one second.
        /// The waits are built once and reused each pass.
        /// </summary>
        private System.Collections.IEnumerator UpdateSeconds()
        {
            const float time = 1f;
            WaitForSeconds updateSecondsWait = new WaitForSeconds (time);
            WaitUntil waitUntil = new WaitUntil(CheckIsReady);

            // Tick offline production
            yield return StartCoroutine(LaborManager.Instance.TriggerOfflineProduction());
            
            while(true) {
                yield return waitUntil;
                Tick();
                yield return updateSecondsWait;
            }
        }

        /// <summary>
        /// Hourglass ticks as soon as the game is loaded; scheduled saves, tutorial processing and
        /// back handling wait until it is ready. Without a tutorial view, the four work panels are
        /// switched to UseEmpty.
        /// </summary>
        void Update()
        {
            if (!IsLoaded) return;

            Hourglass.Tick();
            
            if (!IsReady) return;

            if (scheduleSaving)
            {
                SaveAsync();
            }

            if(Tutorial != null) {
                Tutorial.Process();
            } else {
                if(!ExploreView.UseEmpty) {
                    ExploreView.UseEmpty = true;
                }

                if(!ForageView.UseEmpty) {
                    ForageView.UseEmpty = true;
                }

                if(!BuildView.UseEmpty) {
                    BuildView.UseEmpty = true;
                }

                if(!LaborView.UseEmpty) {
                    LaborView.UseEmpty = true;
                }
            }

            // Back Button Update
            if(Input.GetKeyDown(KeyCode.Escape)) {
                Navigation.Back();
            }
        }

        /// <summary>
        /// Maps changed objects to the views that must redraw. Example: a Resource adds Build,
        /// Explore and Resources; a Person adds People, Rehab and Shop. Locations other than the
        /// four kinds add nothing. The HashSet keeps each view only once.
        /// </summary>
        public static List<BasicView> GetGroupsToBeRefreshed(List<Base> targets) {
            HashSet<BasicView> result = new HashSet<BasicView>();

            foreach(Base target in targets) {
                if(target is Location) {
                    if(target is Explore) {
                        result.Add(ExploreView);
                    } else if(target is Forage) {
                        result.Add(ForageView);
                    } else if(target is Build) {
                        result.Add(BuildView);
                    } else if(target is Labor) {
                        result.Add(LaborView);
                    }
                } else if(target is Person) {
                    result.Add(PeopleView);
                    result.Add(RehabView);
                    result.Add(ShopView);
                } else if(target is Item) {
                    result.Add(BuildView);
                    result.Add(ExploreView);
                    if(target is Resource) {
                        result.Add(ResourcesView);
                    } else if (target is Part) {
                        result.Add(PartsView);
                    } else {
                        result.Add(ForageView);
                    }
                } else if(target is ShopItem) {
                    result.Add(ShopView);
                }
            }

            List<BasicView> temp = new List<BasicView>(result.Count);
            foreach(BasicView item in result) {
                temp.Add(item);
            }

            return temp.Distinct().ToList();
        }

        /// <summary>
        /// Enters camp view: sets CampViewEnabled, lets each work panel re-read its state and moves
        /// the reminder down. ShowHandles undoes each step.
        /// </summary>
        public void HideHandles() {
            CampViewEnabled = true;
            forageView.UpdateStatePublic();
            exploreView.UpdateStatePublic();
            buildView.UpdateStatePublic();
            laborView.UpdateStatePublic();
            campViewReminderController.MoveDown();
            hiddenHandles = true;
        }

        public void ShowHandles()
        {
            CampViewEnabled = false;
            forageView.UpdateStatePublic();
            exploreView.UpdateStatePublic();
            buildView.UpdateStatePublic();
            laborView.UpdateStatePublic();
            campViewReminderController.MoveUp();
            hiddenHandles = false;
        }

        private bool hiddenHandles = false;

        /// <summary>
        /// Shows the handles when they are hidden or any person is on the people panel. Hides them
        /// only when the panel is empty and forceToggle is true, so a call with false never hides
        /// them.
        /// </summary>
        public void ToggleHandles(bool forceToggle = true)
        {
            if(hiddenHandles || peopleView.Total > 0)
            {
                ShowHandles();
                closeCampViewButton.SetActive(false);
            }
            else if(peopleView.Total == 0 && forceToggle)
            {
                HideHandles();
                closeCampViewButton.SetActive(true);
            }
        }

        /// <summary>
        /// Any nonzero count hides the camp view reminder; zero leaves it as is.
        /// </summary>
        public void HideCampViewReminder(int count)
        {
            if (count != 0)
            {
                campViewReminderController.HideReminder();
            }
        }
    }
}
