/*
 * Runs a pannable, pinch-zoomable map of explore locations inside a dial that slides open from a
 * handle. Explore models become pooled views stored in modelToViewDictionary, get bound to map
 * slots (friend, hunt, pirate and other locations by separate rules), and get tags while new.
 * UpdateFogOfWar collects visible view positions into slotPositions and the bounds cb and raises
 * updateRT; OnRenderObject then redraws fogRT, which the terrain shader reads. Update pans and
 * pinches content with an elastic limit from cb, LateUpdate eases it with inertia, and
 * UpdateTerrain re-syncs the terrain uvRect after every move. Opening the dial switches cameras
 * and masks, then a coroutine pans to a queued live event or a newly found location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DorneVo;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
namespace DriftwoodIsland
{
    public class ExploreMapView : VerticalDialView<Explore, ExploreView>
    {

        private const int extraHeight = 100;
        private const int handleHeight = 60;

        /// <summary>
        /// Added to the handle's target y when the dial opens; OnScreenChanged sets it to 14 on
        /// screens with a bang and 7 otherwise.
        /// </summary>
        private int handleOffset = 7;

        [SerializeField]
        private Camera guiCamera;

        [Header("View Handle")]
        [SerializeField]
        protected ExploreHandleView handleView;
        [SerializeField]
        protected RectTransform handleContainer;

        /// <summary>
        /// Focus shows either a friend's image over the full uvRect or the terrain texture cropped
        /// around the focused view by SnapshotThumb.
        /// </summary>
        [Tooltip("RawImage that displays map location thumbnail")]
        [SerializeField]
        protected RawImage locationThumbImage;

        /// <summary>
        /// Init replaces its material with one built from fogOfWarShader, and UpdateTerrain
        /// rewrites its uvRect whenever content moves or scales.
        /// </summary>
        [SerializeField]
        protected RawImage terrain;
        public RawImage Terrain { get { return terrain; } }

        [SerializeField]
        private Texture terrainMapDuringEvent;
        [SerializeField]
        protected Camera mapCamera;

        [SerializeField]
        private RectTransform viewport;

        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private RectMask2D rectMask;

        /// <summary>
        /// Upper bound for content.localScale.x during a pinch; the lower bound is worked out each
        /// frame from the viewport and content sizes.
        /// </summary>
        [SerializeField]
        private float maxZoom = 0.5f;

        protected Map map;

        /// <summary>
        /// Set in UpdateFogOfWar to the fog bounds size plus the viewport size on each axis.
        /// </summary>
        private Vector2 fogSize = Vector2.zero;

        /// <summary>
        /// When false, Init creates neither the stamp material nor fogRT, and the shader keyword
        /// FOG_OF_WAR is turned off.
        /// </summary>
        [SerializeField]
        private bool useFogOfWar = true;

        [SerializeField]
        private bool useDistortion = true;

        /// <summary>
        /// Gates the ImageEffectDistort pulse that Focus starts on the map camera.
        /// </summary>
        [SerializeField]
        private bool useBlobDistort = true;

        [Header("Map shader")]
        [SerializeField]
        private Texture2D fogStamp;

        [SerializeField]
        private Texture2D fogNoise;

        [SerializeField]
        private Shader fogOfWarStampShader;

        [SerializeField]
        private Shader fogOfWarShader;

        /// <summary>
        /// Temporary 1024x1024 texture taken in Init and given back in OnDestroy; OnRenderObject
        /// draws into it with a 2048-unit pixel matrix, so each texel spans two map units.
        /// </summary>
        private RenderTexture fogRT;

        private Material fogStampMaterial;

        /// <summary>
        /// Clamped to 0..1 before it is passed to the shader as _FogOpacity.
        /// </summary>
        [SerializeField, Range(0, 1.0f)]
        private float fogOfWarOpacity = 0.92f;

        /// <summary>
        /// Null means no friend connections are loaded, and ProcessViews then takes the offline
        /// path; OnFriendsUpdate sets it to null when the fetched list is empty.
        /// </summary>
        List<FriendConnection> friendList;

        /// <summary>
        /// Fog points in render space: x and y come from view positions, and z holds the stamp size
        /// (128) that DrawBetween interpolates.
        /// </summary>
        private List<Vector3> slotPositions = new List<Vector3>();

        [Header("Halloween Island")]
        [SerializeField]
        private ImageAnimation halloweenMonster;
        private bool halloweenFOW = false;

        [Header("Winter Island")]

        [SerializeField]
        private ImageAnimation winterDragonAnimation;
        [SerializeField]
        private ImageAnimation winterVillageAnimation;
        [SerializeField]
        private WinterTimer winterTimer;
        /// <summary>
        /// This flag and the other event fog flags below are written in SetLiveEvent from the
        /// matching trigger's HasFogOfWar.
        /// </summary>
        private bool winterFOW = false;

        [Header("Christmas Island")]
        [SerializeField]
        private ImageAnimation chrismasLightsAnimation;

        private bool christmasFOW = false;

        [Header("Valentines Island")]
        private bool valentinesFOW = false;

        [Header("Pirate Island")]
        [SerializeField]
        private PirateTimer pirateTimer;

        [Header("Xmas 2017")]
        private bool xmasFOW = false;

        [Header("Castle Island")]
        [SerializeField] public DamselTimer damselTimer;
        /// <summary>
        /// Started in OpenDialEnd; Update stops it as soon as a finger touches the screen and plays
        /// whatever it was waiting to show.
        /// </summary>
        Coroutine NewLocationCoroutine;
        [SerializeField]
        private CameraSnapshot mapSnapshot;

        /// <summary>
        /// Request flag: UpdateFogOfWar sets it and OnRenderObject clears it, so fogRT is redrawn
        /// once per request rather than every frame.
        /// </summary>
        bool updateRT;

        /// <summary>
        /// Bounds of the fog points in render space; CameraOffset reads it to limit panning, and it
        /// keeps its last value if no view qualifies.
        /// </summary>
        Bounds cb;

        /// <summary>
        /// Click handlers for the animated map props; each one shows a localized string in upper
        /// case as a toast for 2.5 seconds.
        /// </summary>
        public void OnMonsterClick()
        {
            ToastView.AddToastMessage(Localization.Get(582).ToUpper(), 2.5f);
        }
        public void OnDragonClick()
        {
            ToastView.AddToastMessage(Localization.Get(10494).ToUpper(), 2.5f);
        }
        public void OnVillageClick()
        {
            ToastView.AddToastMessage(Localization.Get(10495).ToUpper(), 2.5f);
        }
        public void OnChrismasTreeClick()
        {
            ToastView.AddToastMessage(Localization.Get(646).ToUpper(), 2.5f);
        }
        /// <summary>
        /// Syncs the Halloween monster, dragon and village animations with what the dispatcher
        /// reports; called at the end of every UpdateFogOfWar.
        /// </summary>
        private void CheckLiveEventMapChanges()
        {
            halloweenMonster.gameObject.SetActive(LiveEventDispatcher.instance.ShowHalloweenMonster());
            winterDragonAnimation.gameObject.SetActive(LiveEventDispatcher.instance.ShowDragon());
            winterVillageAnimation.gameObject.SetActive(LiveEventDispatcher.instance.ShowYeti());
        }
        /// <summary>
        /// Casts the trigger to each known event type and applies only the matches: winter decides
        /// both animations (shown only while the event is active) and its fog flag, and the other
        /// types set their fog flag. UpdateFogOfWar runs afterwards so the map props and the fog
        /// reflect the new event state.
        /// </summary>
        public void SetLiveEvent(LiveEventTrigger trigger)
        {
            HalloweenLiveEvent halloweenevent = trigger as HalloweenLiveEvent;
            if (halloweenevent != null)
            {
                halloweenMonster.gameObject.SetActive(LiveEventDispatcher.instance.ShowHalloweenMonster());
            }
            WinterLiveEvent winterevent = trigger as WinterLiveEvent;
            if (winterevent != null)
            {
                winterDragonAnimation.gameObject.SetActive(winterevent.IsActive() && winterevent.HaveDragon());
                winterVillageAnimation.gameObject.SetActive(winterevent.IsActive() && winterevent.HaveYeti());
                winterFOW = winterevent.HasFogOfWar();
            }
            ChristmasLiveEvent christmastevent = trigger as ChristmasLiveEvent;
            if (christmastevent != null)
            {
                christmasFOW = christmastevent.HasFogOfWar();
            }
            ValentinesLiveEvent valentinesevent = trigger as ValentinesLiveEvent;
            if (valentinesevent != null)
            {
                valentinesFOW = valentinesevent.HasFogOfWar();
            }
            XmasLiveEvent xmasevent = trigger as XmasLiveEvent;
            if (xmasevent != null)
            {
                xmasFOW = xmasevent.HasFogOfWar();
            }
            UpdateFogOfWar();
        }

        /// <summary>
        /// Fixes the dial and handle distances and sets every show and hide duration to 0.75
        /// seconds with no delays. It then builds the terrain material and, when fog is used, the
        /// stamp material and the fog render texture that the shader samples.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Pinch zoom in Update needs two simultaneous touches; CloseDialStart turns this back
            // off.
            Input.multiTouchEnabled = true;

            dialTransform = viewport;

            // Applies the current screen's handle offsets right away, because the listener added
            // in Awake only fires on later changes.
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);

            handleStartDistance = 100;
            handleHiddenDistance = 7f;
            dialEndDistance = 0;

            durationDialShow = 0.75f;
            durationDialHide = 0.75f;
            durationHandleHide = 0.75f;
            durationHandleShow = 0.75f;

            delayDialHide = 0;
            delayDialShow = 0;
            delayHandleHide = 0;
            delayHandleShow = 0;

            // A fresh material per instance means the keyword, texture and opacity settings below
            // change only this terrain image.
            terrain.material = new Material(fogOfWarShader);
            // The thumbnail shares the terrain texture and is later cropped to one location
            // through its uvRect.
            locationThumbImage.texture = terrain.mainTexture;

            // The mask stays off while the map sits idle and is turned on only during the open and
            // close transitions.
            rectMask.enabled = false;

            if (useFogOfWar)
            {
                fogStampMaterial = new Material(fogOfWarStampShader);

                // Point filtering on the stamp and on the render texture keeps the fog edges
                // hard-edged instead of blurred between texels.
                fogStamp.filterMode = FilterMode.Point;

                fogRT = RenderTexture.GetTemporary(1024, 1024, 0, RenderTextureFormat.Default);
                fogRT.filterMode = FilterMode.Point;

                terrain.material.SetTexture("_FogTex", fogRT);
                terrain.material.SetTexture("_FogNoise", fogNoise);
                terrain.material.SetFloat("_FogOpacity", Mathf.Clamp01(fogOfWarOpacity));
                terrain.material.EnableKeyword("FOG_OF_WAR");
            }
            else
            {
                terrain.material.DisableKeyword("FOG_OF_WAR");
            }

            if (useDistortion)
            {
                terrain.material.EnableKeyword("DISTORTION");
            }
            else
            {
                terrain.material.DisableKeyword("DISTORTION");
            }


        }

        /// <summary>
        /// Registers for screen changes and hides the dial canvas; OpenDialAnimation activates it
        /// again. dialTransform is set once more after base.Awake so it points at the viewport.
        /// </summary>
        protected override void Awake()
        {
            zt = handleView;
            dialView = this;
            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
            base.Awake();
            dialTransform = viewport;
            (canvas.transform as RectTransform).anchoredPosition = Vector2.zero;
            canvas.gameObject.SetActive(false);
        }


        /// <summary>
        /// Screens with a bang move the closed handle up to -22 and use a 14-unit offset when open;
        /// other screens use 0 and 7. dialStartDistance equals this view's height, so the closed
        /// dial sits one full height above its open position.
        /// </summary>
        private void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            if (screenSettings.hasBang)
            {
                handleEndDistance = -22;
                handleOffset = 14;
            }
            else
            {
                handleEndDistance = 0;
                handleOffset = 7;
            }
            dialStartDistance = rectTransform.rect.height;
        }

        /// <summary>
        /// RemoveAllListeners clears every handler on the event, including any added elsewhere, so
        /// this view's handler is the only one left and a reload cannot stack duplicates.
        /// </summary>
        public override void Load()
        {
            SocialManager.instance.onFriendsUpdate.RemoveAllListeners();
            SocialManager.instance.onFriendsUpdate.AddListener(OnFriendsUpdate);
            base.Load();
        }

        public override void Reload()
        {
            // Caches the current map before the base reload rebuilds the views.
            map = Collection.CookBook.Map;
            base.Reload();
        }

        /// <summary>
        /// Fetches the friend list and, when it is empty, leaves friendList null so ProcessViews
        /// uses the saved slots. For each friend it creates or updates a FriendExplore keyed by
        /// ExploreHelper.GenerateId; entries whose connection is not Facebook have their view and
        /// model removed. Refresh then rebuilds and places the views.
        /// </summary>
        private void OnFriendsUpdate(FriendConnection fc = null)
        {
            Debug.Log("Update friend list");
            friendList = SocialManager.GetFriends(ConnectionType.FACEBOOK);
            if (friendList.Count == 0)
            {
                friendList = null;
                return;
            }


            AchievementManager.TriggerEvent(EventTrigger.HAVE_FRIEND, null, friendList.Count);

            foreach (var item in friendList)
            {

                // Add and UpdateOnlineFriendViews derive the same id from a connection, which is
                // how a connection, its FriendExplore and its view are matched up.
                string newTest = ExploreHelper.GenerateId(item);

                FriendExplore obj = Collection.GetObject<FriendExplore>(newTest);

                if (item.connection == ConnectionType.FACEBOOK)
                {
                    if (obj == null)
                    {

                        ExploreHelper.GenerateFriendExplore(item);
                    }
                    else
                    {
                        ExploreHelper.UpdateFriendExplore(obj);
                    }
                }
                else
                {
                    if (obj != null)
                    {
                        ExploreView exploreView = null;
                        if (modelToViewDictionary.TryGetValue(obj, out exploreView))
                        {
                            if (exploreView != null)
                            {
                                Remove(exploreView);
                            }
                        }

                        Remove(obj);
                    }
                }
            }

            Refresh();
        }

        /// <summary>
        /// For each friend explore without a slot, claims the slot stored under its SlotId when
        /// CanOwn allows it. It then copies the result into the FriendItemView, so a friend still
        /// without a slot gets a null Slot.
        /// </summary>
        private void UpdateOfflineFriendViews()
        {
            List<FriendExplore> list = Collection.GetGroup<FriendExplore>("explore");

            if (list == null || list.Count == 0)
            {
                return;
            }


            foreach (var item in list)
            {
                FriendExplore friendexp = item as FriendExplore;
                if (!friendexp.HasSlot())
                {
                    Slot slot = friendexp.GetSlotBySlotId();
                    if (slot.CanOwn(friendexp))
                    {
                        slot.SetOwner(friendexp);
                    }
                }
                ExploreView view;
                modelToViewDictionary.TryGetValue(item, out view);

                if (view != null)
                {
                    FriendItemView hView = view as FriendItemView;
                    if (hView != null)
                    {
                        hView.Slot = friendexp.HasSlot() ? friendexp.GetSlotBySlotId() : null;
                        hView.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Drops null and non-Facebook entries and falls back to the offline path when none are
        /// left. Friends are sorted by location count, most first, so they pick slots earlier. Each
        /// friend's locations are tried from last to first; for each one, random free slots within
        /// 100 units of that location's slot are tried until one accepts. The search stops at the
        /// first location that yields a slot. Example: locations [A, B, C] with no ownable slot
        /// near C gives currentLocation B when B succeeds.
        /// </summary>
        private void UpdateOnlineFriendViews()
        {
            friendList.RemoveAll(item => item == null || !(item.connection == ConnectionType.FACEBOOK));

            if (friendList.Count == 0)
            {
                UpdateOfflineFriendViews();
                return;
            }

            friendList = friendList.OrderByDescending(x => x == null ? 0 : x.locations == null ? 0 : x.locations.Length).ToList();
            foreach (var item in friendList)
            {
                if (item.locations == null || item.locations.Length == 0)
                {
                    continue;
                }

                FriendExplore fexp = Collection.GetObject<FriendExplore>(ExploreHelper.GenerateId(item));
                ExploreView exploreView = null;

                if (fexp == null)
                    continue;

                modelToViewDictionary.TryGetValue(fexp, out exploreView);

                if (exploreView == null)
                    continue;

                FriendItemView fiw = exploreView as FriendItemView;
                if (fiw != null)
                {
                    // Cleared first so the check after the inner loop can tell whether this
                    // location produced a placement.
                    fiw.Slot = null;

                    for (int i = item.locations.Length - 1; i >= 0; i--)
                    {
                        if (item.locations[i] == null)
                            continue;

                        item.currentLocation = item.locations[i];
                        fiw.Connection = item;

                        Explore place = Collection.GetObject<Explore>(item.currentLocation);
                        Slot s = place != null ? place.GetSlotBySlotId() : null;

                        if (s != null)
                        {
                            var availableSlots = Collection.CookBook.Map.GetFreeSlotsAroundTarget(s, 100f);

                            while (availableSlots.Count > 0)
                            {
                                // Random pick without replacement: removing the chosen entry means
                                // each candidate is tried at most once, and the loop ends when the
                                // list is empty.
                                int index = UnityEngine.Random.Range(0, availableSlots.Count);
                                var slot = availableSlots[index];
                                availableSlots.RemoveAt(index);
                                if (slot.CanOwn(fexp))
                                {
                                    fexp.SlotId = slot.SlotId;
                                    slot.Owner = fexp as IBindable;
                                    fiw.Slot = slot;
                                    break;
                                }
                            }

                            if (fiw.Slot != null)
                            {
                                break;
                            }
                        }
                    }

                    fiw.Refresh();
                }
            }
        }

        /// <summary>
        /// Claims each hunt's stored slot when CanOwn allows it, then binds the slot to the hunt's
        /// view fetched through Game.ExploreView.
        /// </summary>
        private void UpdateHuntViews()
        {
            List<HuntExplore> huntList = Collection.GetGroup<HuntExplore>("explore");
            for (int i = 0; i < huntList.Count; i++)
            {
                Slot s = huntList[i].GetSlotBySlotId();

                if (s.CanOwn(huntList[i]))
                {
                    huntList[i].SlotId = s.SlotId;
                    s.Owner = huntList[i] as IBindable;
                    HuntItemView exploreView = Game.ExploreView.Get(huntList[i]) as HuntItemView;
                    exploreView.Slot = s;
                }
            }
        }

        private void UpdatePirateViews()
        {
        }

        /// <summary>
        /// Hunt slots are claimed before any friend placement in the same pass; the friend step
        /// then picks offline or online placement depending on whether friendList is null.
        /// </summary>
        protected override void ProcessViews()
        {
            UpdateHuntViews();
            UpdatePirateViews();

            if (friendList == null)
            {
                UpdateOfflineFriendViews();
            }
            else
            {
                UpdateOnlineFriendViews();
            }
        }

        public override void Add(ExploreView view)
        {
            base.Add(view);
        }

        public override void Remove(ExploreView view)
        {
            base.Remove(view);
        }

        /// <summary>
        /// Unlocks the discover entry of a location that is not yet full so its image can be shown.
        /// Friend, hunt and pirate models reuse their existing view or spawn one from the "views"
        /// pool, with visibility decided by VisibiltyChecker; every other model goes through
        /// base.Add and is bound to the slot found by owner id.
        /// </summary>
        public override void Add(Explore model)
        {
            ExploreView view = null;

            if (model.Discover != null && !BaseExtension.IsFull(model.Discover.Amount))
            {
                if (LockExtension.IsLocked(model.Discover))
                {
                    LockExtension.Unlock(model.Discover);//need to unlock this images so it can be seen in TutorialExploreView
                }
            }

            if (model is FriendExplore)
            {
                FriendConnection friend = null;
                if (friendList != null)
                {
                    // Finds the connection whose generated id matches this model; it stays null
                    // when no friend list is loaded, and the view then keeps whatever Connection
                    // it already had.
                    friend = friendList.Find(connection => ExploreHelper.GenerateId(connection) == (model as FriendExplore).Id);
                }

                FriendItemView item = null;
                if (!modelToViewDictionary.TryGetValue(model, out view))
                {
                    item = PoolManager.Pools["views"].Spawn("FriendItemView", containerTransform).GetComponent<FriendItemView>();
                    item.gameObject.SetActive(VisibiltyChecker(model));
                    item.Init();
                    item.Model = model;
                    modelToViewDictionary.Add(model, item);
                }
                else
                {
                    item = view as FriendItemView;
                }

                if (friend != null)
                {
                    if (item != null)
                    {
                        item.Connection = friend;
                    }
                }

                // Scale is reset to one on both new and reused views.
                item.transform.localScale = Vector2.one;
            }
            else if (model is HuntExplore)
            {
                HuntItemView item = null;
                if (!modelToViewDictionary.TryGetValue(model, out view))
                {
                    item = PoolManager.Pools["views"].Spawn("HuntItemView", containerTransform).GetComponent<HuntItemView>();
                    item.gameObject.SetActive(VisibiltyChecker(model));
                    item.Init();
                    item.Model = model;
                    modelToViewDictionary.Add(model, item);
                }
                else
                {
                    item = view as HuntItemView;
                }
                // Hunt and pirate views look up their slot by the model's SlotId, while the
                // generic branch below uses GetSlotByOwnerId.
                Slot slot = model.GetSlotBySlotId();
                slot.SetOwner(model);
                item.Slot = slot;
                item.transform.localScale = Vector2.one;
                item.Refresh();
            }
            else if (model is PirateExplore)
            {
                PirateItemView item = null;
                if (!modelToViewDictionary.TryGetValue(model, out view))
                {
                    item = PoolManager.Pools["views"].Spawn("PirateItemView", containerTransform).GetComponent<PirateItemView>();
                    item.gameObject.SetActive(VisibiltyChecker(model));
                    item.Init();
                    item.Model = model;
                    modelToViewDictionary.Add(model, item);
                }
                else
                {
                    item = view as PirateItemView;
                }
                Slot slot = model.GetSlotBySlotId();
                slot.SetOwner(model);
                item.Slot = slot;
                item.transform.localScale = Vector2.one;
                item.Refresh();
            }
            else
            {
                base.Add(model);
                if (modelToViewDictionary.TryGetValue(model, out view))
                {
                    Slot slot = model.GetSlotByOwnerId();
                    slot.SetOwner(model);
                    view.Slot = slot;
                    view.Refresh();
                }
            }
        }

        public RectTransform GetContent()
        {
            return content;
        }

        /// <summary>
        /// Builds the fog point list and its bounds from the views, then requests a fog redraw.
        /// Blacklisted models are skipped, except hunts, pirates and the whitelisted ids. Positions
        /// are shifted into render space, where y grows downward: anchored (300, -200) becomes
        /// (316, 216). Live event map points only widen cb, while live event fog points only add
        /// stamps.
        /// </summary>
        public void UpdateFogOfWar()
        {
            int visibleCount = 0;

            slotPositions.Clear();

            foreach (var item in modelToViewDictionary.Values)
            {
                // Ids in this list count toward the fog even when blacklisted.
                List<string> idWhiteList = new List<string> { "explore_damsel", "explore_marble_long", "explore_marble_short", "explore_marble_manual" };

                if (LockExtension.IsBlacklisted(item.Model) && !(item.Model is HuntExplore) && !(item.Model is PirateExplore) && !idWhiteList.Contains(item.Model.Id))
                    continue;

                Vector2 range = (item.transform as RectTransform).anchoredPosition;
                float x = (range.x + 16);
                float y = (-range.y + 16);

                if (item.Model is FriendExplore)
                {
                    FriendItemView friendItem = item as FriendItemView;
                    // A friend view counts only when its connection has a current location; a
                    // location that exists and is locked excludes it.
                    if (friendItem != null && friendItem.Connection != null && friendItem.Connection.currentLocation != null)
                    {
                        Explore place = Collection.GetObject<Explore>(friendItem.Connection.currentLocation);
                        if (place != null && place.IsLocked())
                            continue;
                    }
                    else
                        continue;
                }

                slotPositions.Add(new Vector3(x, y, 128f));
                // The first point resets cb to a zero-size box at that point instead of merging
                // with bounds left over from an earlier call.
                if (visibleCount++ == 0)
                {
                    cb.center = new Vector3(x, y, 0f);
                    cb.size = Vector3.zero;
                }
                else
                {
                    cb.Encapsulate(new Vector3(x, y, 0f));
                }
            }
            foreach (var item in LiveEventDispatcher.instance.GetMapPoints())
            {
                cb.Encapsulate(item);
            }
            foreach (var item in LiveEventDispatcher.instance.GetMapFOWs())
            {
                slotPositions.Add(item);
            }

            CheckLiveEventMapChanges();

            fogSize = new Vector2(cb.size.x + viewport.rect.width, cb.size.y + viewport.rect.height);

            // Request render to new RT and shade it with IO positions

            if (!useFogOfWar)
                return;


            updateRT = true;

            UpdateTerrain();
        }

        /// <summary>
        /// Redraws fogRT once per request, inside Unity's render callback. It clears to opaque
        /// black, fills the convex hull of three or more points with the stamp material, and then
        /// stamps along the outline. A single point gets one 128-unit stamp, and no points leaves
        /// only the clear. The previous active render texture and matrix are restored at the end so
        /// other rendering is not left pointing at fogRT.
        /// </summary>
        void OnRenderObject()
        {
            if (!useFogOfWar || !updateRT)
                return;

            updateRT = false;

            float scaleFloat = 128f;

            List<Vector3> stampList;

            var prevRT = RenderTexture.active;
            RenderTexture.active = fogRT;
            GL.PushMatrix();
            // Left 0, right 2048, bottom 2048, top 0: y grows downward, which matches the flipped
            // y built in UpdateFogOfWar.
            GL.LoadPixelMatrix(0, 2048, 2048, 0);
            GL.Clear(true, true, new Color(0f, 0f, 0f, 1.0f));

            if (slotPositions.Count >= 3)
            {
                // Hull vertices are triangulated into index triples that GL.TRIANGLES consumes
                // three at a time.
                stampList = ConvexHull.convex_hull(slotPositions);
                var tr = new Triangulator(stampList);
                List<int> indices = tr.Triangulate();
                fogStampMaterial.SetPass(0);
                GL.Begin(GL.TRIANGLES);
                for (int i = 0; i < indices.Count; i++)
                {
                    int index = indices[i];
                    GL.Vertex3(stampList[index].x, stampList[index].y, 0);
                }
                GL.End();
            }
            else
            {
                stampList = slotPositions;
            }
#pragma warning disable CS0618 // Type or member is obsolete // OnRenderObject looks to be still supported.
            if (stampList.Count == 1)
            {
                Graphics.DrawTexture(new Rect(stampList[0].x - scaleFloat * 0.5f, stampList[0].y - scaleFloat * 0.5f, scaleFloat, scaleFloat), fogStamp);
            }
            else
            {
                for (int i = 0; i < stampList.Count; i++)
                {
                    Vector3 A = stampList[i];
                    // The modulo wraps the last vertex back to the first so the outline closes;
                    // with two points this draws A to B and then B to A.
                    Vector3 B = stampList[(i + 1) % stampList.Count];
                    DrawBetween(A, B, scaleFloat);
                }
            }

            // Each live event stamp uses x and y as its center and z as its side length.
            foreach (var s in LiveEventDispatcher.instance.GetMapStamps())
            {
                float scale = s.z;
                float x = s.x;
                float y = s.y;

                Graphics.DrawTexture(new Rect(x - scale * 0.5f, y - scale * 0.5f, scale, scale), fogStamp);
            }
#pragma warning restore CS0618 // Type or member is obsolete
            GL.PopMatrix();
            RenderTexture.active = prevRT;
        }

        /// <summary>
        /// Lays stamps along the segment A-B, leaving out both endpoints. Stamp size is 1 at the
        /// ends and shrinks toward BEND at the middle, since EASED - BEND*(EASED-1) equals EASED +
        /// BEND*(1-EASED). BEND falls with length: 0.5 at 400 units, 0.75 at 200. Example: A.z =
        /// B.z = 128 and a distance of 200 give 50 steps and a middle stamp of about 96.
        /// </summary>
        void DrawBetween(Vector3 A, Vector3 B, float SIZE)
        {
            float BEND = 0.5f;
            float DIST = Vector2.Distance((Vector2)A, (Vector2)B);
            BEND = 1f - ((1f - BEND) * DIST / 400);

            // Roughly one stamp per 4 units of distance, with a minimum of 2 steps, which draws
            // nothing for very short edges.
            int STEPS = Mathf.Max(2, Mathf.CeilToInt(DIST / 4));
            for (int e = 1; e < (STEPS - 1); e++)
            {
                float ease = (float)e / (float)(STEPS - 1);
                Vector2 LERP = Vector2.Lerp((Vector2)A, (Vector2)B, ease);
                float EASED = (1f - Mathf.Sin(ease * Mathf.PI));
                float STAMPSIZE = Mathf.Lerp(A.z, B.z, ease) * (EASED - BEND * (EASED - 1f));
                Graphics.DrawTexture(new Rect(LERP.x - STAMPSIZE * 0.5f, LERP.y - STAMPSIZE * 0.5f, STAMPSIZE, STAMPSIZE), fogStamp);
            }
        }

        /// <summary>
        /// Returns how far POS lies outside the allowed content range, and zero inside it. x must
        /// stay within [-cb.max.x*s, -cb.min.x*s] and y within [cb.min.y*s, cb.max.y*s], with y not
        /// negated because render space already flipped it. Example: cb.x from 100 to 900 at scale
        /// 0.5 allows x from -450 to -50, so x = -20 gives an offset of 30.
        /// </summary>
        Vector2 CameraOffset(Vector2 POS)
        {
            Vector2 offset = Vector2.zero;

            float BX = (-cb.max.x * content.localScale.x);
            float AX = (-cb.min.x * content.localScale.x);
            if (POS.x < BX)
                offset.x = POS.x - BX;
            if (POS.x > AX)
                offset.x = POS.x - AX;


            float BY = (+cb.min.y * content.localScale.y);
            float AY = (+cb.max.y * content.localScale.y);
            if (POS.y < BY)
                offset.y = POS.y - BY;
            if (POS.y > AY)
                offset.y = POS.y - AY;


            return offset;
        }

        /// <summary>
        /// Pulls an out-of-range position back by |offset|^0.9, so dragging stiffens past the edge:
        /// an overshoot of 100 is pulled back about 63, leaving about 37 beyond the limit.
        /// </summary>
        Vector2 CameraBind(Vector2 POS)
        {
            Vector2 OFF = CameraOffset(POS);

            if (OFF.x != 0)
                POS.x = POS.x - RubberDelta(OFF.x);

            if (OFF.y != 0)
                POS.y = POS.y - RubberDelta(OFF.y);

            return POS;
        }

        private static float RubberDelta(float overStretching)
        {
            return (Mathf.Sign(overStretching) * Mathf.Pow(Mathf.Abs(overStretching), 0.9f));
        }

        private void CameraPosClear()
        {
            cameraPos.Clear();
        }

        /// <summary>
        /// Keeps the last five content positions and sets _easeSpeed to the average per-sample
        /// change. Example: x samples 0, 10, 20, 30, 40 give (40 - 0) / 5 = 8 units per frame once
        /// the drag ends.
        /// </summary>
        private void CameraPosAdd()
        {
            cameraPos.Add(content.anchoredPosition);

            if (cameraPos.Count > 5)
                cameraPos.RemoveAt(0);

            _easeSpeed.x = (content.anchoredPosition.x - cameraPos[0].x) / cameraPos.Count;
            _easeSpeed.y = (content.anchoredPosition.y - cameraPos[0].y) / cameraPos.Count;
            _easeSpeed.z = (content.localScale.y - cameraPos[0].z) / cameraPos.Count;
        }

        private List<Vector3> cameraPos = new List<Vector3>();
        Vector3 _easeSpeed = Vector3.zero;
        Vector2 initialScale = Vector2.one;
        float initialDistance = 1f;

        /// <summary>
        /// Runs only while the dial canvas is visible, and rebuilds the fog when fogRT has lost its
        /// contents. Any touch cancels the new-location pan and plays what it was holding. Zero
        /// fingers start easing, one finger pans and two fingers pinch zoom; input stops once
        /// another screen is pushed onto navigation.
        /// </summary>
        protected override void Update()
        {
            if (!canvas.gameObject.activeSelf)
                return;

            base.Update();

            if (useFogOfWar && !fogRT.IsCreated())
            {
                UpdateFogOfWar();
            }

            //this is used to prevent map moving if we're zoom in explore detail
            if (Game.Navigation.Count > 1)
                return;

            int tcount = Input.touchCount;

            if (tcount > 0 && NewLocationCoroutine != null)
            {
                StopCoroutine(NewLocationCoroutine);
                NewLocationCoroutine = null;
                if (couroutineLocalView != null)
                {
                    couroutineLocalView.PlayShowNewAnimation();
                    couroutineLocalView = null;
                }
                LiveEventDispatcher.instance.PlayQueued();
            }

            if (tcount == 0)
            {
                if (lastTouchCount != 0)
                {
                    _easing = true;
                    _panning = false;
                }
            }
            else if (tcount == 1)
            {
                Touch touch1 = Input.touches[0];
                // Converts the screen point through the map camera into viewport local space, so
                // finger deltas match content anchored units.
                Vector2 tp1 = viewport.InverseTransformPoint(mapCamera.ScreenToWorldPoint(touch1.position));

                // Also fires when dropping from two fingers to one, restarting the pan from the
                // remaining finger so the map does not jump.
                if (touch1.phase == TouchPhase.Began || lastTouchCount != 1)
                {
                    _easing = false;
                    _panning = true;

                    initialPosition = content.anchoredPosition;
                    initialPress = tp1;

                    CameraPosClear();
                }
                else if (touch1.phase == TouchPhase.Moved)
                {
                    if (_panning)
                    {
                        // Content follows the finger's total movement since the press, with the
                        // elastic edge limit applied.
                        content.anchoredPosition = CameraBind(initialPosition + (tp1 - initialPress));
                        CameraPosAdd();
                        UpdateTerrain();
                    }


                }
                else if (touch1.phase == TouchPhase.Ended)
                {
                    _easing = true;
                    _panning = false;
                }
            }
            else if (tcount == 2)
            {
                _panning = true;
                _easing = false;

                Touch touch1 = Input.touches[0];
                Touch touch2 = Input.touches[1];

                float newDistance = Mathf.Max(0, Vector2.Distance(touch1.position, touch2.position));
                Vector2 pinch = viewport.InverseTransformPoint(mapCamera.ScreenToWorldPoint((touch1.position + touch2.position) * 0.5f));



                if (lastTouchCount != 2)
                {
                    initialDistance = newDistance;
                    initialScale = content.localScale;
                    initialPosition = content.anchoredPosition;
                    initialPress = pinch;

                    CameraPosClear();
                }

                // Ratio of the current finger spread to the spread when the pinch began, applied
                // to the scale captured at that moment.
                float ratio = newDistance / initialDistance;

                // Smallest scale at which content still covers the viewport on both axes; for
                // example, a 1080x1920 viewport on 4096x4096 content gives max(0.26, 0.47) = 0.47.
                float minScale = Mathf.Max(viewport.rect.width / content.sizeDelta.x, viewport.rect.height / content.sizeDelta.y);

                if ((initialScale.x * ratio) < minScale)
                {
                    ratio = minScale / initialScale.x;
                }
                else if ((initialScale.x * ratio) > maxZoom)
                {
                    ratio = maxZoom / initialScale.x;
                }

                content.localScale = initialScale * ratio;

                // Simplifies to pinch - ratio*(initialPress - initialPosition), which keeps the
                // content point first under the pinch center under the current center; at ratio 1
                // it is a plain pan.
                content.anchoredPosition = CameraBind(pinch - (ratio * (pinch - (initialPosition + (pinch - initialPress)))));

                UpdateTerrain();
            }

            lastTouchCount = tcount;
        }

        /// <summary>
        /// Applies inertia and spring-back after a release. On an axis that is out of range, speed
        /// is replaced by -20% of the overshoot (an overshoot of 50 gives -10 per frame). Speed
        /// then decays by 10% per frame and snaps to zero below one unit, and easing stops once
        /// _easeSpeed is zero.
        /// </summary>
        private void LateUpdate()
        {

            if (!_easing)
                return;

            Vector2 CO = CameraOffset(content.anchoredPosition);

            if (CO == Vector2.zero && _easeSpeed == Vector3.zero)
            {
                _easing = false;
                return;
            }

            Vector3 anchoredPositionTemp = content.anchoredPosition;

            for (int i = 0; i < 2; i++)
            {
                if (CO[i] != 0)
                    _easeSpeed[i] = -CO[i] * 0.2f;

                if (_easeSpeed[i] != 0)
                {
                    anchoredPositionTemp[i] += _easeSpeed[i];

                    _easeSpeed[i] *= 0.9f;

                    if (Mathf.Abs(_easeSpeed[i]) < 1f)
                    {
                        _easeSpeed[i] = 0;
                    }
                }
                else
                {
                    _easeSpeed[i] = 0;
                }
            }

            if (_easeSpeed == Vector3.zero)
            {
                _easing = false;
            }
            else
            {
                content.anchoredPosition = anchoredPositionTemp;

                UpdateTerrain();
            }

        }

        protected override bool CreationChecker(Explore model)
        {
            return base.CreationChecker(model);
        }

        /// <summary>
        /// Shows unlocked locations that are not blacklisted; hunts and pirates stay visible even
        /// when blacklisted.
        /// </summary>
        protected override bool VisibiltyChecker(Explore model)
        {

            return !model.IsLocked() && (!model.IsBlacklisted() || (model is HuntExplore) || (model is PirateExplore));
        }


        /// <summary>
        /// After the base rebuild, the terrain, the tags and the focus on the current view are
        /// brought back in step with the views.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            UpdateTerrain();
            UpdateTags();
            if (CurrentView)
            {
                Focus(CurrentView);
            }
        }

        /// <summary>
        /// The handle tag takes its type from the first new view (Pirates, then Hunt, otherwise
        /// Normal) and shows only while the dial is closed. Per-view tags check the current hunt
        /// before pirates. Hunt and pirate tags attach to the view's own transform; normal tags
        /// attach to GetTagParent. Views that are no longer new lose their tag.
        /// </summary>
        public override void UpdateTags()
        {
            base.UpdateTags();

            bool newFound = false;

            TagType tagType = TagType.Normal;
            for (int i = 0; i < viewList.Count; i++)
            {
                if (viewList[i].Model.IsNew)
                {
                    if (viewList[i].Model is PirateExplore)
                        tagType = TagType.Pirates;
                    else if (viewList[i].Model == HuntManager.GetCurrentHunt())
                        tagType = TagType.Hunt;
                    else
                        tagType = TagType.Normal;

                    newFound = true;
                    break;
                }
            }

            if (newFound && !isDialOpen)
            {
                Tag t = handleTagManager.AddTag(tagType, null, handleContainer);
                if (t != null)
                {
                    t.Orientation = this.Type;
                    t.SetPadding(5f, 15f);
                    t.Animate = true;
                }
            }
            else
            {
                handleTagManager.RemoveTag(null);
            }

            for (int i = 0; i < viewList.Count; i++)
            {
                RectTransform r = viewList[i].transform as RectTransform;

                if (viewList[i].Model.IsNew)
                {
                    Tag t = null;
                    if (viewList[i].Model == HuntManager.GetCurrentHunt())
                        t = groupTagManager.AddTag(TagType.Hunt, viewList[i], r);
                    else if (viewList[i].Model is PirateExplore)
                        t = groupTagManager.AddTag(TagType.Pirates, viewList[i], r);
                    else
                        t = groupTagManager.AddTag(TagType.Normal, viewList[i], viewList[i].GetTagParent());

                    if (t != null)
                    {
                        t.Orientation = GroupOrientation.Bottom;
                        t.SetOffset(new Vector2(0, 0));
                        t.SetPadding(12f, 17f);
                        t.Animate = true;
                    }
                }
                else
                {
                    groupTagManager.RemoveTag(viewList[i]);
                }
            }
        }

        private Vector2 FindPointOnRectangle(Rect rect, Rect target)
        {

            return Vector2.zero;
        }

        /// <summary>
        /// GetWorldCorners gives bottom-left at index 0 and top-right at index 2, so the rect is in
        /// world units.
        /// </summary>
        private Rect GetScreenCoordinates(RectTransform uiElement)
        {
            var worldCorners = new Vector3[4];
            uiElement.GetWorldCorners(worldCorners);
            var result = new Rect(
                      worldCorners[0].x,
                      worldCorners[0].y,
                      worldCorners[2].x - worldCorners[0].x,
                      worldCorners[2].y - worldCorners[0].y);
            return result;
        }

        /// <summary>
        /// Handle presses do nothing while the build, forage or labor views are open, or while the
        /// tutorial does not allow "explore".
        /// </summary>
        protected override void OnHandleDown(UnityEngine.EventSystems.PointerEventData data)
        {
            if (Game.BuildView.IsOpen || Game.ForageView.IsOpen || Game.LaborView.IsOpen)
            {
                return;
            }

            if (!Game.Instance.TutorialCanOpen("explore"))
                return;

            base.OnHandleDown(data);
        }



        /// <summary>
        /// Captured when a pan or pinch starts; lastTouchCount holds the previous frame's finger
        /// count and is used to detect changes between gestures.
        /// </summary>
        Vector2 initialPosition, initialPress;

        bool _panning = false;
        bool _easing = false;
        int lastTouchCount = 0;

        /// <summary>
        /// Tweens the handle to its end position, runs the base step, then waits the show duration.
        /// </summary>
        protected override IEnumerator OpenHandleAnimation()
        {
            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0, handleEndDistance), durationHandleShow).SetEase(Ease.InOutBack);

            yield return StartCoroutine(base.OpenHandleAnimation());
            yield return new WaitForSeconds(durationHandleShow);
        }

        /// <summary>
        /// Waits durationHandleShow rather than durationHandleHide; Init sets both to 0.75.
        /// </summary>
        protected override IEnumerator CloseHandleAnimation()
        {
            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0, handleStartDistance), durationHandleHide).SetEase(Ease.InOutBack);

            yield return new WaitForSeconds(durationHandleShow);

            yield return StartCoroutine(base.CloseHandleAnimation());
        }

        /// <summary>
        /// Moves input and the handle canvas to the map camera and raises handle sorting to 106 for
        /// the open state. After one frame it centers the current view by placing content at the
        /// negated, scaled center of that view's bounds relative to content. The fog is then
        /// rebuilt for the open map.
        /// </summary>
        protected override IEnumerator OpenDialStart()
        {

            Input.multiTouchEnabled = true;

            mapCamera.enabled = true;
            rectMask.enabled = true;
            Game.Instance.CurrentCamera = null;
            handleCanvas.worldCamera = mapCamera;
            handleTransform.anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, handleTransform.anchoredPosition.y);
            handleCanvas.sortingOrder = 106;

            yield return null;
            if (CurrentView)
            {
                content.anchoredPosition = Vector3.Scale(-RectTransformUtility.CalculateRelativeRectTransformBounds(content, CurrentView.transform as RectTransform).center, content.localScale);
            }

            UpdateFogOfWar();

            yield return StartCoroutine(base.OpenDialStart());
        }

        /// <summary>
        /// Hides the new location first so that PlayShowNewLocationIfPossible can reveal it. The
        /// dial starts one view height above, the canvas turns on a frame later, and both dial and
        /// handle tween in; the handle ends at handleContainer height minus view height plus
        /// handleOffset.
        /// </summary>
        protected override IEnumerator OpenDialAnimation()
        {
            FindNewLocationAndHideIt();

            dialTransform.DOKill();
            dialTransform.anchoredPosition = new Vector2(0, rectTransform.rect.height);
            yield return null;
            canvas.gameObject.SetActive(true);
            dialTransform.DOAnchorPos(new Vector2(0, dialEndDistance), durationDialShow).SetEase(Ease.InOutBack);

            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0, handleContainer.rect.height - rectTransform.rect.height + handleOffset), durationDialShow).SetEase(Ease.InOutBack);

            yield return StartCoroutine(base.OpenDialAnimation());
            yield return new WaitForSeconds(durationDialShow);
        }

        /// <summary>
        /// The map camera becomes the game's current camera and the GUI camera is switched off; the
        /// new-location reveal starts only after the base step completes.
        /// </summary>
        protected override IEnumerator OpenDialEnd()
        {
            Game.Instance.CurrentCamera = mapCamera;
            rectMask.enabled = false;
            guiCamera.enabled = false;

            yield return StartCoroutine(base.OpenDialEnd());

            NewLocationCoroutine = StartCoroutine(PlayShowNewLocationIfPossible());
        }

        ExploreView newExploreView;
        ExploreView couroutineLocalView;

        /// <summary>
        /// Picks the first new view that is not the current hunt, a pirate or a friend. It keeps a
        /// view already chosen on an earlier call, since only PlayShowNewLocationIfPossible clears
        /// newExploreView.
        /// </summary>
        protected void FindNewLocationAndHideIt()
        {
            for (int i = 0; i < viewList.Count; i++)
            {
                RectTransform r = viewList[i].transform as RectTransform;

                if (viewList[i].Model.IsNew)
                {
                    if (viewList[i].Model == HuntManager.GetCurrentHunt())
                        continue;

                    if (viewList[i].Model is PirateExplore)
                        continue;

                    if (viewList[i].Model is FriendExplore)
                        continue;

                    if (newExploreView == null)
                    {
                        newExploreView = viewList[i];
                    }
                }
            }

            if (newExploreView != null)
            {
                newExploreView.Hide();
            }
        }

        /// <summary>
        /// When live events are queued, resets the scale to 1 and pans to the first event's
        /// transform center, plays the queue, then reveals the hidden new view. Otherwise it pans
        /// straight to the hidden view and reveals it. Each pan lasts about two seconds because the
        /// timer grows by half the frame time up to 1.
        /// </summary>
        protected IEnumerator PlayShowNewLocationIfPossible()
        {
            List<LiveEventBase> queued = LiveEventDispatcher.instance.GetMapOvverrideList();

            if (queued.Count > 0)
            {
                RectTransform animateTransform = queued[0].GetMapTransform();
                float timer = 0;
                content.localScale = Vector3.one;
                Vector3 startPosition = content.anchoredPosition;
                if (animateTransform != null)
                {
                    Vector3 tmp = animateTransform.anchoredPosition;
                    Vector2 size = animateTransform.rect.center;
                    // The content offset that centers the event is the negated sum of its anchored
                    // position and its rect center.
                    Vector3 targetAnchoredPosition = new Vector3(tmp.x + size.x, tmp.y + size.y, 0) * -1f;
                    do
                    {
                        timer += (Time.deltaTime * 0.5f);
                        content.anchoredPosition = Vector2.Lerp(startPosition, targetAnchoredPosition, DOVirtual.EasedValue(0, 1, timer, Ease.InOutQuad));
                        UpdateTerrain();
                        yield return null;
                    }
                    while (timer < 1f);
                }

                LiveEventDispatcher.instance.PlayQueued();
                couroutineLocalView = newExploreView;
                newExploreView = null;
                if (couroutineLocalView != null)
                {
                    couroutineLocalView.PlayShowNewAnimation();
                    couroutineLocalView = null;
                }
            }
            else
            {
                couroutineLocalView = newExploreView;
                newExploreView = null;
                if (couroutineLocalView != null)
                {
                    float timer = 0;
                    content.localScale = Vector3.one;
                    Vector3 startPosition = content.anchoredPosition;
                    Vector3 targetAnchoredPosition = (Vector3)((couroutineLocalView.transform as RectTransform).anchoredPosition * -1f);
                    do
                    {
                        timer += (Time.deltaTime * 0.5f);
                        content.anchoredPosition = Vector2.Lerp(startPosition, targetAnchoredPosition, DOVirtual.EasedValue(0, 1, timer, Ease.InOutQuad));
                        UpdateTerrain();
                        yield return null;
                    }
                    while (timer < 1f);

                    if (couroutineLocalView != null)
                    {
                        couroutineLocalView.PlayShowNewAnimation();
                        couroutineLocalView = null;
                    }
                }
            }
        }

        protected void CancelNewLocationCoroutine()
        {

        }

        /// <summary>
        /// The mask is on for the slide out, multitouch is disabled, the handle x returns to 0, and
        /// the handle canvas moves back to the GUI camera.
        /// </summary>
        protected override IEnumerator CloseDialStart()
        {
            rectMask.enabled = true;

            Input.multiTouchEnabled = false;

            handleTransform.anchoredPosition = new Vector2(0, handleTransform.anchoredPosition.y);
            handleCanvas.worldCamera = guiCamera;
            guiCamera.enabled = true;
            Game.Instance.CurrentCamera = null;

            yield return StartCoroutine(base.CloseDialStart());
        }

        /// <summary>
        /// Tweens the dial back up to dialStartDistance and the handle to its end position, then
        /// waits the hide duration.
        /// </summary>
        protected override IEnumerator CloseDialAnimation()
        {
            dialTransform.DOKill();
            dialTransform.DOAnchorPos(new Vector2(0, dialStartDistance), durationDialHide).SetEase(Ease.InOutBack);

            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0, handleEndDistance), durationHandleHide).SetEase(Ease.InOutBack);

            yield return StartCoroutine(base.CloseDialAnimation());
            yield return new WaitForSeconds(durationHandleHide);
        }

        /// <summary>
        /// Hides the dial canvas and returns handle sorting to 6, undoing the 106 set in
        /// OpenDialStart.
        /// </summary>
        protected override IEnumerator CloseDialEnd()
        {
            guiCamera.enabled = true;
            Game.Instance.CurrentCamera = null;
            rectMask.enabled = false;
            canvas.gameObject.SetActive(false);
            handleCanvas.sortingOrder = 6;

            yield return StartCoroutine(base.CloseDialEnd());
        }


        /// <summary>
        /// Rounds content up to whole units (-120.4 becomes -120) and counter-scales the timers so
        /// they keep their screen size (scale 0.5 gives 2). It then maps the terrain uvRect to the
        /// visible region: the u offset is -(x + half the terrain width) / (content width * scale).
        /// Tags refresh only when the whole-unit position changes.
        /// </summary>
        private void UpdateTerrain()
        {
            var x = (float)(Mathf.Ceil(content.anchoredPosition.x));
            var y = (float)(Mathf.Ceil(content.anchoredPosition.y));
            content.anchoredPosition = new Vector2(x, y);

            float limits = content.localScale.x;

            if (winterTimer != null)
            {
                winterTimer.transform.localScale = new Vector3(1f / content.localScale.x, 1f / content.localScale.y, 1); ;
            }

            if (pirateTimer != null)
            {
                pirateTimer.transform.localScale = new Vector3(1f / content.localScale.x, 1f / content.localScale.y, 1); ;
            }

            foreach (var liveEvent in LiveEventDispatcher.instance.GetTimers())
            {
                liveEvent.transform.localScale = new Vector3(1f / content.localScale.x, 1f / content.localScale.y, 1); ;
            }

            if (damselTimer != null)
            {
                damselTimer.transform.localScale = new Vector3(1f / content.localScale.x, 1f / content.localScale.y, 1); ;
            }

            // The uvRect width and height shrink as the scale grows, so a zoom of 0.5 shows twice
            // as much texture in the same rect.
            terrain.uvRect = new Rect(-(x + terrain.rectTransform.rect.width * 0.5f) / (content.sizeDelta.x * limits),
                                  1f - (y + (terrain.rectTransform.rect.height - terrain.rectTransform.sizeDelta.y) * 0.5f) / (content.sizeDelta.y * limits),
                                  terrain.rectTransform.rect.width / (terrain.mainTexture.width * limits),
                                  terrain.rectTransform.rect.height / (terrain.mainTexture.height * limits));



            //Update tags every time we move around the map
            if (oldX != (int)x || oldY != (int)y)
            {
                UpdateTags();
            }

            oldX = (int)x;
            oldY = (int)y;
        }
        int oldX, oldY;

        public void SnapshotThumb(ExploreView view)
        {
            SnapshotThumb(view, locationThumbImage);
        }

        /// <summary>
        /// The icon is set to the terrain texture before the lookup, so an unknown id still leaves
        /// terrain shown, with its previous uvRect.
        /// </summary>
        public void SnapshotThumb(string locationId, RawImage icon)
        {
            icon.texture = terrain.mainTexture;
            Explore exp = Collection.GetObject<Explore>(locationId);
            if (exp == null)
            {
                return;
            }

            ExploreView cableView = null;
            if (modelToViewDictionary.TryGetValue(exp, out cableView))
            {
                if (cableView != null)
                {
                    SnapshotThumb(cableView, icon);
                }
            }
        }

        /// <summary>
        /// Crops the terrain to an icon-sized window at the view's top-left. Example: a 2048
        /// texture, position (512, -256) and icon size 128 give (0.25, 0.8125, 0.0625, 0.0625). The
        /// 1 + term converts downward anchored y into bottom-origin UV.
        /// </summary>
        public void SnapshotThumb(ExploreView view, RawImage icon)
        {
            if (view == null)
            {
                return;

            }
            Vector2 size = icon.rectTransform.sizeDelta;

            float _width = terrain.mainTexture.width;
            float _height = terrain.mainTexture.height;

            var pos = (view.transform as RectTransform).anchoredPosition;
            icon.uvRect = new Rect(
                                       Mathf.Ceil(pos.x) / _width,
                                       1 + Mathf.Ceil(pos.y - size.y) / _height,
                                       size.x / _width,
                                       size.y / _height);
        }

        /// <summary>
        /// Acts only when the given explore is the current one; it then selects and focuses every
        /// other view from last to first, so the lowest-index other view ends up selected.
        /// </summary>
        public void Deselect(Explore explore)
        {
            if (currentModel != explore)
            {
                return;
            }
            for (int i = viewList.Count - 1; i >= 0; i--)
            {
                if (viewList[i].Model != explore)
                {
                    Select(viewList[i]);
                    Focus(viewList[i]);
                }
            }
        }

        /// <summary>
        /// Drops the saved model when it is gone from the collection, and saves null when it is
        /// locked or blacklisted. With nothing saved, it selects each non-blacklisted view from
        /// last to first, so the lowest index ends up selected. A saved model that is already
        /// current is left alone.
        /// </summary>
        protected override void AutoSelect()
        {
            Explore model = LoadCurrent();

            if (model != null && Collection.GetObject<Explore>(model.Id) == null)
            {
                //Be sure object still in map
                model = null;
            }

            if (model != null)
            {
                if (model.IsLocked() || model.IsBlacklisted())
                {
                    model = null;
                    SaveCurrent(model);
                }
            }

            if (model == null && viewList.Count > 0)
            {
                for (int i = viewList.Count - 1; i >= 0; i--)
                {
                    if (viewList[i].Model.IsBlacklisted())
                        continue;

                    Select(viewList[i].Model);
                }
            }
            else if (model != null && model == currentModel)
            {
            }
            else if (model != null && model != currentModel && viewList.Count > 0)
            {
                Select(model);
            }
        }

        public override void Select(ExploreView view)
        {
            base.Select(view);

            if (view != null)
            {
                Select(view.Model);
            }
        }

        /// <summary>
        /// A friend view with an image shows that image uncropped; other views show the cropped
        /// terrain. A distortion pulse of strength 0.8 starts at the view position shifted by (16,
        /// -16), the same offset the fog points use.
        /// </summary>
        public override void Focus(ExploreView view)
        {
            FriendItemView viewfi = view as FriendItemView;
            if (viewfi != null && viewfi.Connection != null && viewfi.Connection.image != null)
            {
                locationThumbImage.texture = viewfi.Connection.image;
                locationThumbImage.uvRect = new Rect(0f, 0f, 1f, 1f);
            }
            else
            {
                locationThumbImage.texture = terrain.mainTexture;
                SnapshotThumb(view);
            }

            Focus(view.Model);

            if (useBlobDistort)
            {
                ImageEffectDistort distortShader = mapCamera.GetComponent<ImageEffectDistort>();
                if (distortShader != null)
                {
                    distortShader.StartIt((Vector2)mapCamera.WorldToScreenPoint(view.transform.position + new Vector3(16f, -16f, 0)), 0.8f);
                }
            }
        }

        public override void PlaySoundComplete()
        {
            AudioController.Play("task_complete");
        }

        /// <summary>
        /// Unbinds fogRT if it is the active target before handing it back to the temporary pool.
        /// </summary>
        protected override void OnDestroy()
        {
            terrain.material = null;
            if (RenderTexture.active == fogRT)
                RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(fogRT);
            fogRT = null;

            base.OnDestroy();
        }


        protected override void Tick()
        {

        }

        public void Snapshot(int width = 100, int height = 100, int scale = 1, Action<Texture2D> callback = null)
        {
            mapSnapshot.TakeSnapshot(width, height, scale, callback);
        }
    }
}
