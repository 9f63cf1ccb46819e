/*
 * A logbook list entry showing localized text, an optional animation prefab loaded from Resources,
 * a location icon cropped from a texture, and at most one addon taken from the "views" pool.
 * SetData fills the text, stretches the animation into the story holder and then builds the icon.
 * While enabled, the text is refreshed on every Localization update. ShowAnimate slides the icon
 * and the row content in with OutBack easing, and CleanUp, which Destroy calls first, returns the
 * addon, destroys the animation and drops the view and data references.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DG.Tweening;
using PathologicalGames;
using TMPro;
namespace DriftwoodIsland {
    public class LogbookViewItemAnimation : LogbookViewItem {
        
        [SerializeField] private LayoutGroup layout;
        [SerializeField] private LayoutElement storyHolder;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private RectTransform icon;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private RectTransform addonHolder;
        
        
        private RectTransform anim;
        /// <summary>
        /// Holds the single current addon; AddAddon does nothing while this is set.
        /// </summary>
        private ILogbookAddon addonObject;
        
        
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
            
            // Data is null before SetData and after CleanUp, and a language change can still
            // arrive in either state.
            if (data == null) { return; }
            
            // An empty text hides the text object instead of showing a blank line.
            if (!string.IsNullOrEmpty(data.text)) {
                text.gameObject.SetActive(true);
                if (data.localization != null) {
                    text.text = Localization.GetFromStored(data.localization, data.text);
                } else {
                    text.text = data.text;
                }
            } else {
                text.gameObject.SetActive(false);
            }
        }
        
        
        public override void SetData(LogbookView VIEW, LogbookData DATA) {
            
            base.SetData(VIEW, DATA);
            
            UpdateTexts();
            
            // animation
            
            if (string.IsNullOrEmpty(data.animationId)) { return; }
            
            // A missing or unloadable animation returns early, so UpdateIcon is skipped on this
            // path as well as when animationId is empty.
            var asset = Resources.Load<GameObject>(data.animationId);
            if (asset == null) { return; }
            
            anim = GameObject.Instantiate(asset).transform as RectTransform;
            anim.SetParent(storyHolder.transform, false);
            
            // The height is read from the prefab's own rect before the anchors below stretch it,
            // so the holder takes the prefab's authored height and the animation then fills it.
            storyHolder.preferredHeight = anim.rect.height;
            
            anim.anchoredPosition = Vector2.zero;
            anim.anchorMin = Vector2.zero;
            anim.anchorMax = Vector2.one;
            anim.sizeDelta = Vector2.zero;
            
            UpdateIcon();
        }
        
        
        public void AddAddon<T, U>(U data) where T : LogbookAddon<U> {
            
            // A second add is ignored until RemoveAddon has cleared the current addon.
            if (addonObject != null) { return; }
            
            // The pooled prefab is looked up by the type's namespace-qualified name, so the pool
            // entry must be named to match.
            var addon = PoolManager.Pools["views"].Spawn(typeof(T).ToString(), addonHolder).GetComponent<T>();
            addonObject = addon;
            addon.Data = data;
            addonHolder.gameObject.SetActive(true);
        }
        
        
        public void RemoveAddon() {
            
            if (addonObject == null) { return; }
            
            // The addon cleans itself up before its transform goes back to the pool.
            addonObject.Cleanup();
            
            SpawnPool pool = null;
            // TryGetValue avoids an exception when the pool is gone, and the reference is cleared
            // either way.
            PoolManager.Pools.TryGetValue("views", out pool);
            if (pool) { pool.Despawn((addonObject as UnityEngine.EventSystems.UIBehaviour).transform); }
            
            addonObject = null;
            addonHolder.gameObject.SetActive(false);
        }
        
        
        protected override void ShowAnimate(float DELAY) {

            var time = 0.4f;
            var delay = DELAY;

            icon.anchoredPosition = new Vector2(-50f, icon.anchoredPosition.y);
            // Spacing is the view width rounded up plus one, e.g. a width of 320.4 gives 322.
            var spacing = Mathf.CeilToInt((view.transform as RectTransform).rect.width) + 1;

            // The icon starts 50 units left and eases back to x 0 in 0.24 s, telling the view when
            // it starts and calling OnShow when it ends.
            icon.DOAnchorPos(new Vector2(0f, icon.anchoredPosition.y), time * 0.6f).SetDelay(delay).SetEase(Ease.OutBack).OnStart(view.OnShowAnimationStart).OnComplete(OnShow);
            
            // Left plus right padding stays 38, so the content keeps its width while shifting:
            // with spacing 322 it starts at (322, -284) and tweens to (38, 0), one view-width to
            // the right.
            layout.padding = new RectOffset(spacing, -spacing + 38, 0, 0);
            
            showTween = DOTween.To(() => layout.padding, R => layout.padding = R, new RectOffset(38, 0, 0, 0), time).SetDelay(delay).SetEase(Ease.OutBack);
        }
        
        
        public void UpdateIcon() {
            
            // Hiding the icon first means every early return leaves it hidden.
            icon.gameObject.SetActive(false);
            if (data.location == null) { return; }
            
            if (data.location is DriftwoodIsland.Data.Explore) {
                
                iconImage.rectTransform.sizeDelta = new Vector2(40f, 40f);
                Vector2 iconSize = iconImage.rectTransform.sizeDelta;
                
                var mapWidth = (float)view.textureMap.width;
                var mapHeight = (float)view.textureMap.height;
                
                var slot = (data.location as DriftwoodIsland.Data.Explore).GetSlotBySlotId();
                if (slot != null) {
                    iconImage.texture = view.textureMap;
                    // The UV rect is a fixed 40x40 pixel window on the map, e.g. PosX 200 on a
                    // 1024-wide map gives u 0.195 and width 0.039.
                    iconImage.uvRect = new Rect(Mathf.Ceil(slot.PosX) / mapWidth, 1f + (Mathf.Ceil(slot.PosY - iconSize.y) / mapHeight), iconSize.x / mapWidth, iconSize.y / mapHeight);
                    icon.gameObject.SetActive(true);
                }
            }
            
            else {

                var spr = Collection.GetIcon(data.location);
                if (spr == null) { return; }

                iconImage.texture = spr.texture;
                var rect = spr.textureRect;
                // The longer side is fitted to 40 and the aspect ratio is kept, e.g. a 64x32
                // sprite gives 40x20.
                if (rect.width > rect.height) {
                    iconImage.rectTransform.sizeDelta = new Vector2(40f, 40f * rect.height / rect.width);
                } else {
                    iconImage.rectTransform.sizeDelta = new Vector2(40f * rect.width / rect.height, 40f);
                }

                // This converts the sprite's pixel rect into the 0-to-1 UV space RawImage uses,
                // e.g. x 128 on a 512-wide texture becomes 0.25.
                rect.x /= spr.texture.width;
                rect.y /= spr.texture.height;
                rect.width /= spr.texture.width;
                rect.height /= spr.texture.height;
                iconImage.uvRect = rect;

                icon.gameObject.SetActive(true);
            }
        }
        
        
        public virtual bool IsSameIcon(LogbookViewItemLocation ITEM) {
            
            // This compares references, and a null location never counts as a match.
            if (data.location != null && data.location == ITEM.data.location) { return true; }
            
            return false;
        }
        
        
        public void CleanUp() {
            
            // scene
            
            RemoveAddon();
            
            if (anim != null) {
                GameObject.DestroyImmediate(anim.gameObject);
                anim = null;
                // Frees the Resources-loaded prefab now that nothing references it.
                Resources.UnloadUnusedAssets();
            }
            
            // UI
            
            if (icon != null) { icon.DOKill(); }
            if (iconImage != null) { iconImage.texture = null; }
            
            // references
            
            view = null;
            // With data null, a later language event returns early in UpdateTexts.
            data = null;
        }
        
        
        public override void Destroy() {
            
            CleanUp();
            
            base.Destroy();
        }
    }
}
