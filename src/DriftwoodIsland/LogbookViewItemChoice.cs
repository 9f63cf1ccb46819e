/*
 * Displays one logbook entry that either lists pooled choice buttons or shows a text, with an
 * optional part-shop add-on. SetData adds the add-on when the page type has the PartShop flag,
 * then fills the buttons or the text. Clicking a button calls the choice's Select and, if that
 * succeeds, writes the answer into the row. RemoveChoices returns the add-on and buttons to the
 * "views" pool and animates the bubble down to the new button area height. Destroy calls
 * RemoveChoices before the base teardown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PathologicalGames;
using TMPro;
namespace DriftwoodIsland {
    public class LogbookViewItemChoice : LogbookViewItem {
        
        [SerializeField] private LayoutGroup layout;
        [SerializeField] private LayoutElement bubbleLayout;
        [SerializeField] private RectTransform addonHolder;
        [SerializeField] private RectTransform buttonHolder;
        [SerializeField] private RectTransform icon;
        [SerializeField] private TextMeshProUGUI text;
        
        private ILogbookAddon addonObject;
        
        /// <summary>
        /// Buttons spawned for data.choices, in the same order; UpdateChoices uses their count to
        /// tell which choices already have a button.
        /// </summary>
        private List<LogbookButton> buttons = new List<LogbookButton>();
        
        
        protected override void OnEnable() {
            Localization.OnUpdate.AddListener(OnLanguageChanged);
        }
        
        protected override void OnDisable() {
            Localization.OnUpdate.RemoveListener(OnLanguageChanged);
        }
        
        private void OnLanguageChanged() {
            UpdateTexts();
        }
        
        private void UpdateTexts() {
            
            if (data == null) { return; }
            
            // Choices take priority over text: when a choice list exists, the label is hidden even
            // if text is set. When there is neither, the label is left unchanged.
            if (data.choices != null) {
                UpdateChoices();
                text.gameObject.SetActive(false);
            } else if (!string.IsNullOrEmpty(data.text)) {
                text.gameObject.SetActive(true);
                // When stored localization is present, it supplies the text for the current
                // language; otherwise the raw text is shown.
                if (data.localization != null) {
                    text.text = Localization.GetFromStored(data.localization, data.text);
                } else {
                    text.text = data.text;
                }
            }
        }
        
        
        public override void SetData(LogbookView VIEW, LogbookData DATA) {
            
            base.SetData(VIEW, DATA);
            
            // The owner may be a Location itself or a Story, in which case the Story's Location is
            // used.
            var location = data.owner as DriftwoodIsland.Data.Location;
            var story = data.owner as DriftwoodIsland.Data.Story;
            
            if (story != null && location == null) {
                location = story.Location;
            }
            
            // PartShop is tested as a bit flag, so it can be combined with other page types. A
            // location that is not an Explore reaches the add-on as null.
            if ((data.type & StoryPageType.PartShop) == StoryPageType.PartShop) {
                AddAddon<LogbookPartShopAddon, DriftwoodIsland.Data.Explore>(location as DriftwoodIsland.Data.Explore);
            }
            
            UpdateTexts();
            
            // −1 clears the preferred height, so the bubble sizes itself from its content.
            bubbleLayout.preferredHeight = -1f;
        }
        
        
        public void UpdateChoices() {
            
            if (data.choices == null) { return; }
            
            // Only choices past the current button count get a button: with 2 buttons and 3
            // choices, only choices[2] is added, so repeated calls add no duplicates.
            for (var i = buttons.Count; i < data.choices.Count; i++) {
                AddChoice(data.choices[i]);
            }
        }
        
        
        public void AddAddon<T, U>(U data) where T : LogbookAddon<U> {
            
            if (addonObject != null) { return; }
            
            // Only one add-on at a time; the prefab is looked up by T's full type name in the
            // "views" pool and parented to addonHolder.
            var addon = PoolManager.Pools["views"].Spawn(typeof(T).ToString(), addonHolder).GetComponent<T>();
            addonObject = addon;
            addon.Data = data;
            addonHolder.gameObject.SetActive(true);
        }
        
        
        public void RemoveAddon() {
            
            if (addonObject == null) { return; }
            
            // Cleanup runs before the despawn. If there is no "views" pool, the object is not
            // despawned, but the reference is still cleared and the holder hidden.
            addonObject.Cleanup();
            
            SpawnPool pool = null;
            PoolManager.Pools.TryGetValue("views", out pool);
            if (pool) { pool.Despawn((addonObject as MonoBehaviour).gameObject.transform); }
            
            addonObject = null;
            addonHolder.gameObject.SetActive(false);
        }
        
        
        public void AddChoice(StoryChoice DATA) {
            LogbookButton newChoice = PoolManager.Pools["views"].Spawn("LogbookChoiceButton", buttonHolder).GetComponent<LogbookButton>();
            // OnChoice is attached here and removed in RemoveChoices before the button goes back
            // to the pool, so a reused button carries no old listener.
            newChoice.OnClick.AddListener(OnChoice);
            newChoice.Data = DATA;
            buttons.Add(newChoice);
        }
        
        
        public void RemoveChoices(StoryChoice answer = null) {
            
            RemoveAddon();
            
            SpawnPool pool = null;
            PoolManager.Pools.TryGetValue("views", out pool);
            
            // Height of the button area with the buttons still present, read before they are
            // removed.
            var layoutHeight = buttonHolder.rect.height;
            
            foreach(LogbookButton button in buttons) {
                button.OnClick.RemoveAllListeners();
                button.Data = null;
                // Without a pool, the buttons are destroyed instead.
                if (pool != null) {
                    PoolManager.Pools["views"].Despawn(button.transform);
                } else {
                    Destroy(button.gameObject);
                }
            }
            
            buttons.Clear();
            
            // Rebuilding now makes buttonHolder report its height without the buttons.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout.transform as RectTransform);
            
            // The bubble is pinned at the old height and tweened to the new one over 0.5 s (for
            // example 150 → 0), then set back to −1 so the layout takes over again.
            bubbleLayout.preferredHeight = layoutHeight;
            
            bubbleLayout.DOPreferredSize(new Vector2(bubbleLayout.preferredWidth, buttonHolder.rect.height), 0.5f).OnComplete(delegate() {
                bubbleLayout.preferredHeight = -1f;
            });
            
            if (answer != null) { ShowAnswer(answer); }
        }
        
        
        private void ShowAnswer(StoryChoice answer) {
            text.gameObject.SetActive(true);
            // The answer is copied into data.text. Its localization replaces the stored one only
            // when the answer has one.
            text.text = this.data.text = answer.look.Text;
            if (answer.look.Localization != null) { this.data.localization = answer.look.Localization; }
        }
        
        
        protected override void ShowAnimate(float DELAY) {
            
            var time = 0.4f;
            var delay = DELAY;

            // Mirror of the other rows: the icon starts 50 units to the right, and the padding
            // starts at (38 − spacing, spacing), so the content slides in from the left to (0,
            // 38).
            icon.anchoredPosition = new Vector2(50f, icon.anchoredPosition.y);
            var spacing = Mathf.CeilToInt((view.transform as RectTransform).rect.width) + 1;

            icon.DOAnchorPos(new Vector2(0f, icon.anchoredPosition.y), time * 0.6f).SetDelay(delay).SetEase(Ease.OutBack);
            
            layout.padding = new RectOffset(-spacing + 38, spacing, 0, 0);
            
            // Here the padding tween, not the icon tween, fires view.OnShowAnimationStart and
            // OnShow.
            showTween = DOTween.To(() => layout.padding, R => layout.padding = R, new RectOffset(0, 38, 0, 0), time).SetDelay(delay).SetEase(Ease.OutBack).OnStart(view.OnShowAnimationStart).OnComplete(OnShow);
        }
        
        
        public override bool HasChoices {
            get { return buttons.Count > 0; }
        }
        
        
        public void OnChoice(LogbookButton BUTTON) {
            
            StoryChoice data = BUTTON.Data;
            if (data == null) { return; }
            
            // Select receives a delegate that runs OnChoice again for this same button; a false
            // result leaves the answer unshown.
            var success = data.Select(delegate() { OnChoice(BUTTON); });
            if (!success) { return; }
            
            ShowAnswer(data);
        }
        
        
        public override void Destroy() {
            // The icon tween is stopped first. RemoveChoices then clears the add-on and buttons
            // without showing an answer.
            if (icon != null) { icon.DOKill(); }
            
            RemoveChoices();
            
            base.Destroy();
        }
    }
}
