/*
 * Keeps an in-memory history of logbook entries built from story pages, shows the newest part of
 * it as pooled items in a chat-style scroll view, and stores the last page of entries as JSON.
 * AddLogStart, AddPage and RemoveChoices only append to or edit the history list; UpdateLog then
 * finds which entries are new by locating the data of the last shown item, recycles the oldest
 * items above elementsPerPage, spawns items for the new entries and stacks everything from the
 * bottom up. Show and Hide slide the panel in and out by tweening its anchors, and every finished
 * Hide saves. LogbookData entries store their location by id across serialization, and each view
 * item links back to its entry through viewItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

using DG.Tweening;

using PathologicalGames;

using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    /// <summary>
    /// One history entry. Fields marked NonSerialized are not written to JSON, so an entry loaded
    /// from disk has no choices, owner, type or view item.
    /// </summary>
    [Serializable]
    public class LogbookData : ISerializationCallbackReceiver
    {
        [SerializeField]
        public string uid;
        [SerializeField]
        public string imageId;
        [SerializeField]
        public string personId;
        [SerializeField]
        public string animationId;
        [SerializeField]
        public string text;
        [SerializeField]
        public bool isPlayer;
        [SerializeField]
        public bool isSeparator;
        [SerializeField]
        public List<string> localization;
        [SerializeField]
        public bool isSubBlock;
        /// <summary>
        /// Holds location's Id only for JSON. OnBeforeSerialize writes it and OnAfterDeserialize
        /// resolves it back into location.
        /// </summary>
        [SerializeField]
        string locationId;

        /// <summary>
        /// Set only in OnAfterDeserialize. LogbookViewItem.Init reads it to show restored entries
        /// at once, with no show animation.
        /// </summary>
        [NonSerialized]
        public bool loadedFromSave = false;

        /// <summary>
        /// Set by LogbookViewItem.SetData and cleared by its CleanUp. RemoveChoices reaches the
        /// shown choice item through this link.
        /// </summary>
        [NonSerialized]
        public LogbookViewItem viewItem;
        [NonSerialized]
        public Location location;


        /// <summary>
        /// A non-null list marks the entry as a choice entry, and UpdateLog then spawns a
        /// LogbookViewItemChoice for it. RemoveChoices sets it back to null.
        /// </summary>
        [NonSerialized]
        public List<StoryChoice> choices;
        [NonSerialized]
        public Base owner;
        [NonSerialized]
        public StoryPageType type;

        
        /// <summary>
        /// Resolves the saved id back into a Location. A null or empty id gives no location. The
        /// entry is then flagged as restored.
        /// </summary>
        public void OnAfterDeserialize()
        {
            
            if(!string.IsNullOrEmpty(locationId))
            {
                location = Collection.GetObject<Location>(locationId);
            }
            else
            {
                location = null;
            }

            loadedFromSave = true;
        }
        
        /// <summary>
        /// Copies the location's Id into the serialized field, so the NonSerialized location can be
        /// rebuilt by id after loading.
        /// </summary>
        public void OnBeforeSerialize()
        {
            if (location != null)
            {
                locationId = location.Id;
            } else
            {
                locationId = null;
            }
        }
    }

    public class LogbookView : DialogView
    {
        /// <summary>
        /// Points at the most recently awakened LogbookView; it is set in Awake.
        /// </summary>
        public static LogbookView instance;
        [Header("Settings")]
        [SerializeField]
        private int elementsPerPage = 30;

        [Header("References")]
        [SerializeField]
        private RectTransform rootView;

        /// <summary>
        /// The shown items in history order, oldest first. The last node's data is the newest
        /// history entry that has been shown.
        /// </summary>
        private LinkedList<LogbookViewItem> items = new LinkedList<LogbookViewItem>();
        [SerializeField]
        private ScrollRectChat scrollRect;

        [SerializeField]
        public Texture2D textureMap;
        [SerializeField]
        public RawImage textureMapReference;



        /// <summary>
        /// The close row. It exists only while the dialog is open and no choices are pending. Its
        /// presence also decides whether back navigation is allowed.
        /// </summary>
        LogbookViewItemClose closeItem;

        //Keeps track of the latest choice which is added
        private LogbookData choiceData; //Choice data

        /// <summary>
        /// Every entry, oldest first. The list itself is not trimmed; only the display and the save
        /// are limited.
        /// </summary>
        private List<LogbookData> history = new List<LogbookData>();

        string saveFile;

        /// <summary>
        /// Set when opening from CLOSED, so the next UpdateLog jumps straight to the bottom instead
        /// of scrolling there over time.
        /// </summary>
        private bool moveToBottom;

        [Header("iPhone X stuff")]

        [SerializeField]
        UnityEngine.UI.Image defaultBackground;
        [SerializeField]
        UnityEngine.UI.Image iPhoneXBackground;


        /// <summary>
        /// Parks the panel off-screen to the right by spanning its anchors from x 1 to 2 with a
        /// zero size delta; Show and Hide slide between this and full screen. It applies the
        /// current screen settings at once, not only on later changes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            saveFile = Application.persistentDataPath + "/LogbookJSON.save";

            instance = this;

            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.anchorMax = new Vector2(2f, 1f);
            rectTransform.anchorMin = new Vector2(1f, 0f);

            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);
        }

        private void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            if(screenSettings.hasBang)
            {
                defaultBackground.gameObject.SetActive(false);
                iPhoneXBackground.gameObject.SetActive(true);
            } else
            {
                defaultBackground.gameObject.SetActive(true);
                iPhoneXBackground.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Navigation to this view is passed on only while the close row exists; otherwise it is
        /// blocked, so the log stays open while choices are pending.
        /// </summary>
        protected override void OnNavigation(GameObject view)
        {
            if (view == gameObject)
            {

                if (closeItem != null)
                {
                    base.OnNavigation(view);
                }
                else
                {
                    Game.Navigation.Blocked();
                }
            }
        }

        /// <summary>
        /// Back does nothing unless the close row is shown.
        /// </summary>
        protected override void OnBackButtonClick()
        {
            if (closeItem != null)
                base.OnBackButtonClick();
        }

        /// <summary>
        /// Left empty so that clicking the shade never closes the log.
        /// </summary>
        protected override void OnShadeClick()
        {
        }

        /// <summary>
        /// Ignored if already open or opening. Reversing a closing slide starts at once; otherwise
        /// it waits 2.2 s. Opening from CLOSED builds the items first and registers with
        /// navigation. DOKill stops a running hide tween before the new anchor tweens start, and
        /// OnShowEnd runs when the min-anchor tween completes.
        /// </summary>
        public override void Show()
        {
            if (state == DialogState.OPEN || state == DialogState.OPENING)
            {
                return;
            }

            float delay = (state == DialogState.CLOSING) ? 0.00f : 2.20f;
            Debug.Log(textureMapReference);
            // The as cast yields null when the referenced texture is not a Texture2D.
            textureMap = textureMapReference.texture as Texture2D;
            
            gameObject.SetActive(true);
            if (state == DialogState.CLOSED)
            {
                moveToBottom = true;
                UpdateLog();
                Game.Navigation.Add(gameObject);
            }
            else
            {
                OnShowStart();
            }

            state = DialogState.OPENING;

            dialogCanvas.UpdateVisibility();
            dialogCanvas.ShadeShow(delay);
            float time = 0.5f;
            rectTransform.DOKill();
            rectTransform.DOAnchorMax(Vector2.one, time).SetDelay(delay);
            rectTransform.DOAnchorMin(Vector2.zero, time).SetDelay(delay).OnComplete(OnShowEnd);
            
        }

        protected override void OnShowStart()
        {
        }

        /// <summary>
        /// Refreshes the log again after the slide-in, so the close row can be added now that the
        /// dialog is no longer opening.
        /// </summary>
        protected override void OnShowEnd()
        {
            base.OnShowEnd();
            UpdateLog();
        }

        /// <summary>
        /// Ignored if already closed or closing. Interrupting an opening reverses at once;
        /// otherwise it waits 0.5 s. The anchors return to (1,0)-(2,1) and OnHideEnd runs when the
        /// min-anchor tween completes.
        /// </summary>
        public override void Hide()
        {
            if (state == DialogState.CLOSED || state == DialogState.CLOSING)
            {
                return;
            }

            float delay = (state == DialogState.OPENING) ? 0.00f : 0.5f;

            OnHideStart();
            float time = 0.5f;
            rectTransform.DOKill();
            rectTransform.DOAnchorMax(new Vector2(2, 1), time).SetDelay(delay);
            rectTransform.DOAnchorMin(new Vector2(1, 0), time).SetDelay(delay).OnComplete(OnHideEnd);
        }

        /// <summary>
        /// Returns the close row to the pool and saves the history each time the log finishes
        /// closing.
        /// </summary>
        protected override void OnHideEnd()
        {
            base.OnHideEnd();
            if (closeItem != null)
            {
                closeItem.Destroy();
                PoolManager.Pools["views"].Despawn(closeItem.transform);
                closeItem = null;
            }
            Save();
        }

        public void AddLogStart()
        {
            // An entry with no text, image, person, animation or choices, so UpdateLog renders it
            // as a separator.
            history.Add(new LogbookData{ isSeparator = true });
        }

        /// <summary>
        /// Turns one block into at most one entry. Animation wins over text, and text wins over
        /// image or person. A block with none of these adds nothing.
        /// </summary>
        void AddLog(StoryBlock BLOCK, bool PLAYER, Location LOCATION = null)
        {
            if (BLOCK == null)
            {
                Debug.LogError("block is null , please check Story Block");
                return;
            }

            LogbookData data;
            if (BLOCK.hasAnimation)
            {
                
                data = new LogbookData
                {
                    text = (BLOCK.hasText) ? DisplayUtil.ReplaceWithIcons(BLOCK.text) : null,
                    animationId = BLOCK.id,
                    location = LOCATION
                };

                // The icon replacement rewrites the block's own localization list in place before
                // it is copied into the entry.
                if (BLOCK.hasText && BLOCK.localization != null)
                {
                    for(int i = 0; i < BLOCK.localization.Count; i++)
                    {
                        BLOCK.localization[i] = DisplayUtil.ReplaceWithIcons(BLOCK.localization[i]);
                    }
                    data.localization = new List<string>(BLOCK.localization);
                }
                else if(BLOCK.hasText && BLOCK.localization == null)
                {
                    Debug.LogError("BLOCK.localization is null please check StoryBlock localization");
                }

                history.Add(data);
            }
            else if (BLOCK.hasText)
            {
                // Image and person ids both reuse the block id; UpdateLog only checks that they
                // are non-empty.
                data = new LogbookData
                {
                    text = DisplayUtil.ReplaceWithIcons(BLOCK.text),
                    imageId = (BLOCK.hasImage) ? BLOCK.id : null,
                    personId = (BLOCK.hasPerson) ? BLOCK.id : null,
                    isPlayer = PLAYER,
                    location = LOCATION
                };

                if (BLOCK.localization != null)
                {
                    for (int i = 0; i < BLOCK.localization.Count; i++)
                    {
                        BLOCK.localization[i] = DisplayUtil.ReplaceWithIcons(BLOCK.localization[i]);
                    }
                    data.localization = new List<string>(BLOCK.localization);
                }
                else
                {
                    Debug.LogError("BLOCK.localization is null please check StoryBlock localization");
                }

                history.Add(data);
            }
            else if (BLOCK.hasImage || BLOCK.hasPerson)
            {
                // An empty text with a non-empty image or person id still counts as content in
                // UpdateLog, so this is not drawn as a separator.
                history.Add(new LogbookData
                {
                    text = string.Empty,
                    imageId = (BLOCK.hasImage) ? BLOCK.id : null,
                    personId = (BLOCK.hasPerson) ? BLOCK.id : null,
                    isPlayer = PLAYER,
                    location = LOCATION
                });
            }
        }

        

        /// <summary>
        /// Logs each block as non-player. The location is the page owner if that is a Location,
        /// else the owning Story's location. Choices collect in one pending entry until
        /// RemoveChoices runs. For example, page one has blocks b1 and b2 with choices A and B,
        /// which gives [b1, b2, C{A,B}]. If page two adds b3 and choice D before RemoveChoices, the
        /// result is [b1, b2, C{A,B,D}, b3].
        /// </summary>
        public void AddPage(StoryPage DATA)
        {
            if (DATA.Blocks != null)
            {
                Location location = DATA.Owner as Location;
                Story story = DATA.Owner as Story;
                if (location == null && story != null)
                {
                    location = story.Location;
                }

                foreach (StoryBlock b in DATA.Blocks)
                {
                    AddLog(b, false, location);
                }
            }

            if (choiceData == null)
            {
                choiceData = new LogbookData { text = null, isPlayer = true, choices = new List<StoryChoice>() };
                history.Add(choiceData);
            }

            // The newest page's type and owner overwrite those of earlier pages in the same
            // pending entry.
            choiceData.type = DATA.Type;
            choiceData.owner = DATA.Owner;

            // Page type is a flag set; only pages with the Choice bit contribute choices.
            if ((DATA.Type & StoryPageType.Choice) == StoryPageType.Choice)
            {
                for (int i = 0; i < DATA.Choices.Count; i++)
                {
                    choiceData.choices.Add(DATA.Choices[i]);
                }
            }

            if (state == DialogState.OPEN)
            {
                UpdateLog();
            }
            
        }

        /// <summary>
        /// Empties the pending entry's choices and forwards the chosen answer to its shown item.
        /// Forgetting choiceData makes the next AddPage start a new choice entry. The old entry
        /// stays in history.
        /// </summary>
        public void RemoveChoices(StoryChoice answer = null)
        {
            if(choiceData != null)
            {
                
                choiceData.choices = null;
                if(choiceData.viewItem != null)
                {
                    (choiceData.viewItem as LogbookViewItemChoice).RemoveChoices(answer);
                }
            }

            choiceData = null;
        }

        public void ForceUpdateLog()
        {
            UpdateLog();
        }

        /// <summary>
        /// Only entries newer than the last shown item are spawned. Earlier items are reused,
        /// trimmed from the top, and the whole list is re-stacked each call.
        /// </summary>
        void UpdateLog()
        {
            // historyStart means how many entries, counted from the end of history, are not shown
            // yet. It starts at all of them for the case where nothing is shown or no match is
            // found.
            int historyStart = history.Count;

            if (items.Count > 0)
            {
                LogbookViewItem lastItem = items.Last.Value;
                // Searches from the newest entry backwards. If history has 10 entries and the last
                // item shows history[7], the match is at i = 2, so history[8] and history[9] are
                // new.
                for (int i = 0; i < history.Count; i++)
                {
                    if (history[history.Count - 1 - i] == lastItem.data)
                    {
                        historyStart = i;
                        break;
                    }
                }

                float posy = items.First.Value.rectTransform.anchoredPosition.y;
                // Trims so that kept items plus new entries fit the limit. With 28 items, 5 new
                // entries and a limit of 30, this removes max(0, 28+5-30) = 3 of the oldest items.
                int removeCount = Mathf.Min(items.Count, Mathf.Max(0, items.Count + historyStart - elementsPerPage));
                for (int i = 0; i < removeCount; i++)
                {
                    LogbookViewItem item = items.First.Value;
                    items.RemoveFirst();
                    item.Destroy();

                    PoolManager.Pools["views"].Despawn(item.transform);
                }

                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.transform as RectTransform);

                // Shrinks the content by how far the top item moved down, then recomputes the
                // normalized position from the same absolute offset, so the visible part does not
                // jump.
                if (removeCount > 0 && items.Count > 0)
                {
                    float scrollPosition = scrollRect.verticalNormalizedPosition * (scrollRect.content.sizeDelta.y - scrollRect.viewport.rect.height);
                    scrollRect.content.sizeDelta = new Vector2(0f, scrollRect.content.sizeDelta.y + items.First.Value.rectTransform.anchoredPosition.y - posy);
                    scrollRect.verticalNormalizedPosition = scrollPosition / (scrollRect.content.sizeDelta.y - scrollRect.viewport.rect.height);
                }
            }

         
            int count = 0;
            // Walks the new entries from oldest to newest: i = historyStart-1 maps to
            // history[Count-historyStart], and i = 0 maps to the last entry.
            for (int i = historyStart - 1; i >= 0; i--)
            {
                LogbookData data = history[history.Count - 1 - i];
                LogbookViewItem item;

                if (data.choices != null)
                {
                    item = PoolManager.Pools["views"].Spawn("LogbookViewItemChoice", scrollRect.content).GetComponent<LogbookViewItemChoice>();
                
                }
                else if (!string.IsNullOrEmpty(data.animationId))
                {
                    item = PoolManager.Pools["views"].Spawn("LogbookViewItemAnimation", scrollRect.content).GetComponent<LogbookViewItemAnimation>();
                }
                else if (!string.IsNullOrEmpty(data.text) || !string.IsNullOrEmpty(data.imageId) || !string.IsNullOrEmpty(data.personId))
                {
                    // Player text reuses the choice item. Other bubbles are location items chained
                    // to the previous item when that is also a location item.
                    if (data.isPlayer)
                    {
                        item = PoolManager.Pools["views"].Spawn("LogbookViewItemChoice", scrollRect.content).GetComponent<LogbookViewItemChoice>();
                    }
                    else
                    {
                        item = PoolManager.Pools["views"].Spawn("LogbookViewItemLocation", scrollRect.content).GetComponent<LogbookViewItemLocation>();
                        ((LogbookViewItemLocation)item).SetPrevious(
                            (items.Count > 0) ? items.Last.Value as LogbookViewItemLocation : null
                        );
                    }
                }
                else
                {
                    item = PoolManager.Pools["views"].Spawn("LogbookViewSeparator", scrollRect.content).GetComponent<LogbookViewItemSeparator>();
                }

              
                
                // The width is set to the content width before the rebuild, so the height fits the
                // wrapped content. Init must follow SetData because it reads data.loadedFromSave.
                item.SetData(this, data);
                item.rectTransform.sizeDelta = new Vector2(scrollRect.content.rect.width, item.rectTransform.sizeDelta.y);
                LayoutRebuilder.ForceRebuildLayoutImmediate(item.rectTransform);
                item.Init();

                
                items.AddLast(item);

                if(item.state == ItemState.HIDDEN)
                {
                    
                    // Staggers the reveal: the first new item waits 0.3 s and each further one 0.4
                    // s more. Restored items are already DISPLAYED and skip this.
                    item.Show(0.30f + count * 0.40f);
                    count++;

                    
                }
            }

            if(state == DialogState.OPEN)
            {
                // The close row appears unless the newest item is a choice item that still has
                // choices. It is kept outside items. The count increment lengthens the final
                // scroll to cover it.
                if(items.Count == 0 || !(items.Last.Value is LogbookViewItemChoice) || !(items.Last.Value as LogbookViewItemChoice).HasChoices)
                {
                    if (closeItem == null)
                    {
                        closeItem = PoolManager.Pools["views"].Spawn("LogbookViewItemClose", scrollRect.content).GetComponent<LogbookViewItemClose>();

                        closeItem.SetData(this, null);
                        closeItem.rectTransform.sizeDelta = new Vector2(scrollRect.content.rect.width, closeItem.rectTransform.sizeDelta.y);
                        closeItem.text = "<i><b><sprite name=icons_exit_log></b></i><space=5>" + Localization.Get(Localization.Key.LOGBOOK_CLOSE);
                    }
                    count++;
                }
                else
                {
                    if (closeItem != null)
                    {
                        closeItem.Destroy();
                        PoolManager.Pools["views"].Despawn(closeItem.transform);
                        closeItem = null;
                    }
                }
            }
            else
            {
                if (closeItem != null)
                {
                    closeItem.Destroy();
                    PoolManager.Pools["views"].Despawn(closeItem.transform);
                    closeItem = null;
                }
            }


            // Stacks from the bottom with a 1-unit gap, and each item's y includes its own height.
            // A 40-high close row, then items 100 and 60 high (newest first), give y = 41, 142 and
            // 203, and a content height of 203.
            Vector2 pos = Vector2.zero;
            
            if (closeItem != null) {
                pos.y += closeItem.rectTransform.sizeDelta.y + 1f;
                closeItem.rectTransform.anchoredPosition = pos;
            }

            LinkedListNode<LogbookViewItem> node = items.Last;
            while (node != null)
            {
                pos.y += node.Value.rectTransform.sizeDelta.y + 1f;
                node.Value.rectTransform.anchoredPosition = pos;
                node = node.Previous;
            }

            scrollRect.content.sizeDelta = new Vector2(0f, Mathf.Abs(pos.y));

            if (moveToBottom)
            {
                scrollRect.MoveToBottom();
                moveToBottom = false;
            }
            else
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.transform as RectTransform);
                // The scroll takes 0.5 s per newly revealed item, so it keeps pace with the
                // staggered show.
                scrollRect.ScrollToBottom(count * 0.50f);
            }
        }

        public void OnShowAnimationStart()
        {
            AudioController.Play("logbook_bubble_show");
        }

        /// <summary>
        /// Saves the newest elementsPerPage entries; with 45 entries and a limit of 30 that is
        /// indices 15 to 44. Writing to a temp file first leaves the old save untouched if the
        /// write fails. Exceptions are swallowed.
        /// </summary>
        public void Save()
        {
            List<LogbookData> dataToSave = new List<LogbookData>();
            for (int i = Mathf.Max(0, history.Count - elementsPerPage); i < history.Count; i++)
            {
                dataToSave.Add(history[i]);
            }

            try
            {
                LogbookSaveData save = new LogbookSaveData(dataToSave);

                string json = JsonUtility.ToJson(save);
                File.WriteAllText(saveFile + ".temp", json);
                File.Delete(saveFile);
                File.Move(saveFile + ".temp", saveFile);
                File.Delete(saveFile + ".temp");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Replaces the history only when the file parses into a non-null list; otherwise the save
        /// files are deleted. Restored entries get loadedFromSave and show without animation.
        /// choiceData is not touched.
        /// </summary>
        public void Load()
        {
            LogbookSaveData load;
            try
            {
                if (File.Exists(saveFile))
                {
                    string json = File.ReadAllText(saveFile);
                    load = JsonUtility.FromJson<LogbookSaveData>(json);

                    if (load != null && load.data != null)
                    {
                        history.Clear();
                        history.AddRange(load.data);
                    }
                    else
                    {
                        Delete();
                    }
                }
                else
                {
                    Debug.LogWarning("No Logbook SAVEFILE");
                }

            }
            catch (Exception)
            {
                Debug.LogError("Error loading logbook");
            }
        }



        public void Delete()
        {
            // File.Delete does not throw for a missing file, so this works whether or not either
            // file exists.
            File.Delete(saveFile + ".temp");
            File.Delete(saveFile);
        }

        /// <summary>
        /// TryGetValue lets teardown continue when the pool is already gone; the items are then
        /// destroyed directly instead of despawned.
        /// </summary>
        protected override void OnDestroy()
        {
            SpawnPool pool = null;
            PoolManager.Pools.TryGetValue("views", out pool);

            while (items.First != null)
            {
                LogbookViewItem item = items.First.Value;
                items.RemoveFirst();

                item.Destroy();

                if (pool != null)
                {
                    pool.Despawn(item.transform);
                }
                else
                {
                    Destroy(item);
                    Destroy(item.gameObject);
                }
            }

            base.OnDestroy();
        }

    }

    /// <summary>
    /// JsonUtility serializes objects rather than bare lists, so the entries are wrapped in this
    /// class.
    /// </summary>
    [Serializable]
    public class LogbookSaveData
    {
        public bool error;
        [SerializeField]
        public List<LogbookData> data = new List<LogbookData>();


        public LogbookSaveData(List<LogbookData> DATA)
        {
            data = DATA;
        }
    }


    /// <summary>
    /// Items move from HIDDEN through ANIMATING (Show) to DISPLAYED (OnShow, which subclasses call
    /// when their animation ends). Pooled items are reused, so Destroy must clear links before
    /// despawning.
    /// </summary>
    public abstract class LogbookViewItem : UnityEngine.EventSystems.UIBehaviour
    {
        [HideInInspector]
        public LogbookData data;

        protected LogbookView view;

        [HideInInspector]
        public ItemState state;
        protected Tweener showTween;

        [HideInInspector]
        public RectTransform rectTransform;

        protected abstract void ShowAnimate(float DELAY);

        protected override void Awake()
        {
            rectTransform = transform as RectTransform;
            
        }

        /// <summary>
        /// Restored entries start DISPLAYED and active. Others start HIDDEN and inactive, waiting
        /// for Show.
        /// </summary>
        public  virtual void Init() {
            if(this.data != null && this.data.loadedFromSave)
            {
                this.state = ItemState.DISPLAYED;
                gameObject.SetActive(true);
            }
            else
            {
                state = ItemState.HIDDEN;
                gameObject.SetActive(false);
            }

            
        }

        /// <summary>
        /// UpdateLog reads this on the newest item to decide whether the close row may appear.
        /// </summary>
        public virtual bool HasChoices
        {
            get
            {
                return false;
            }
        }

        public virtual void SetData(LogbookView VIEW, LogbookData DATA)
        {
            view = VIEW;
            data = DATA;
            if (data != null)
                data.viewItem = this;
        }

       
        /// <summary>
        /// Only acts from HIDDEN, so repeated calls are ignored. The item is activated before the
        /// subclass animation starts after DELAY.
        /// </summary>
        public void Show(float DELAY)
        {
            if (state != ItemState.HIDDEN)
            {
                return;
            }

            state = ItemState.ANIMATING;

            gameObject.SetActive(true);

            ShowAnimate(DELAY);
        }

        protected void OnShow()
        {
            showTween = null;

            state = ItemState.DISPLAYED;

            

        }

        /// <summary>
        /// Breaks the entry's back link so RemoveChoices cannot reach a recycled item. It also
        /// kills a running show tween so it cannot finish on a pooled object.
        /// </summary>
        private void CleanUp()
        {
            if (data != null)
                data.viewItem = null;

            if (showTween != null)
            {
                showTween.Kill();
                showTween = null;
            }

            view = null;
            data = null;
        }

        /// <summary>
        /// Callers despawn the object right after this, so overrides should release their own state
        /// here.
        /// </summary>
        public virtual void Destroy()
        {
            CleanUp();
        }
    }
}
