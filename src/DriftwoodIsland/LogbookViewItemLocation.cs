/*
 * Displays one logbook entry with a localized text, an optional picture that is either a sprite or
 * a pooled character view, and a location icon. SetData fills these in that order and ends with
 * UpdateIcon. UpdateIcon hides the icon when the row passed to SetPrevious shows the same
 * location, so a run of entries from one place shows it once. For that reason SetPrevious has to
 * be called before SetData. ShowAnimate slides the row in from the right while the icon comes from
 * the left. Destroy returns the character to the pool and releases the icon before the base
 * teardown.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DG.Tweening;
using PathologicalGames;
using TMPro;
namespace DriftwoodIsland {
    public class LogbookViewItemLocation : LogbookViewItem {
        
        [SerializeField] private LayoutGroup layout;
        [SerializeField] private RectTransform icon;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Image image;
        
        
        /// <summary>
        /// Pooled character spawned in SetData for entries with a person id; returned in CleanUp.
        /// </summary>
        private CharacterView character;
        /// <summary>
        /// The row shown just before this one; it is used only to avoid repeating an icon.
        /// </summary>
        private LogbookViewItemLocation previousItem;
        
        
        /// <summary>
        /// Texts follow language changes only while the row is enabled.
        /// </summary>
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
            
            // When stored localization is set, it resolves the text for the current language, with
            // data.text passed along.
            if (data.localization != null) {
                text.text = Localization.GetFromStored(data.localization, data.text);
            } else {
                text.text = data.text;
            }
        }
        
        
        public void SetPrevious(LogbookViewItemLocation PREVIOUS_ITEM) {
            previousItem = PREVIOUS_ITEM;
        }
        
        
        public override void SetData(LogbookView VIEW, LogbookData DATA) {
            
            base.SetData(VIEW, DATA);
            
            UpdateTexts();
            
            // image
            if (!string.IsNullOrEmpty(data.imageId)) {
                // An image id takes priority over a person id; only one picture source is used.
                image.gameObject.SetActive(true);
                var spr = Collection.GetIcon(data.imageId);
                if (spr != null) {
                    image.enabled = true;
                    image.overrideSprite = spr;
                    // The layout uses the sprite's pixel width as min and preferred width and its
                    // height as min height; −1 leaves the preferred height to the layout.
                    var imageLayout = image.GetComponent<LayoutElement>();
                    imageLayout.minWidth = imageLayout.preferredWidth = image.overrideSprite.rect.width;
                    imageLayout.minHeight = image.overrideSprite.rect.height;
                    imageLayout.preferredHeight = -1f;
                }
                else {
                    // An unknown id keeps the picture object active but stops the Image from
                    // drawing.
                    image.enabled = false;
                }
            }
            
            // character
            else if (!string.IsNullOrEmpty(data.personId)) {
                image.gameObject.SetActive(true);
                // The Image itself is hidden so only the character draws. The character is
                // anchored at the bottom centre of the picture area, with its scale and position
                // reset.
                image.enabled = false;
                character = PoolManager.Pools["views"].Spawn("CharacterView", image.transform).GetComponent<CharacterView>();
                character.Init();
                character.Person = Collection.GetObject<Person>(data.personId);
                RectTransform t = character.transform as RectTransform;
                t.localScale = Vector3.one;
                t.anchorMax = t.anchorMin = new Vector2(0.5f, 0);
                t.anchoredPosition = Vector2.zero;
                var imageLayout = image.GetComponent<LayoutElement>();
                // The picture area takes the character's preferred size as both its min and
                // preferred size.
                imageLayout.minWidth = imageLayout.preferredWidth = character.layoutElement.preferredWidth;
                imageLayout.minHeight = imageLayout.preferredHeight = character.layoutElement.preferredHeight;
            }
            
            // no image
            else {
                // With neither id, the picture area is deactivated and drops out of the layout.
                image.gameObject.SetActive(false);
            }
            
            UpdateIcon();
        }
        
        
        protected override void ShowAnimate(float DELAY) {
            
            var time = 0.4f;
            var delay = DELAY;
            
            icon.anchoredPosition = new Vector2(-50f, icon.anchoredPosition.y);
            // The icon slides from −50 to 0 in 0.24 s. For a view 320.4 wide, spacing is 322, so
            // the padding starts at (322, −284), pushing the content right, and is tweened to (38,
            // 0).
            var spacing = Mathf.CeilToInt((view.transform as RectTransform).rect.width) + 1;

            // The icon tween fires OnShowAnimationStart and OnShow; showTween keeps only the
            // padding tween.
            icon.DOAnchorPos(new Vector2(0f, icon.anchoredPosition.y), time * 0.6f).SetDelay(delay).SetEase(Ease.OutBack).OnStart(view.OnShowAnimationStart).OnComplete(OnShow);

            layout.padding = new RectOffset(spacing, -spacing + 38, 0, 0);
            
            showTween = DOTween.To(() => layout.padding, R => layout.padding = R, new RectOffset(38, 0, 0, 0), time).SetDelay(delay).SetEase(Ease.OutBack);
        }
        
        
        public void UpdateIcon() {
            
            icon.gameObject.SetActive(false);
            if (data.location == null) { return; }
            
            // The comparison runs before this row's own location is replaced below. A repeated
            // location leaves the icon hidden.
            if (previousItem == null || !previousItem.IsSameIcon(this)) {
                
                var explore = data.location as DriftwoodIsland.Data.Explore;
                
                // Pirate and hunt explores are not drawn from the map. Their data.location is
                // replaced by a collection building, so later code and the next row's IsSameIcon
                // see the building instead.
                if (explore is DriftwoodIsland.Data.PirateExplore) {
                    explore = null;
                    data.location = Collection.GetObject<Build>("build_flag_collection");
                }
                
                if (explore is DriftwoodIsland.Data.HuntExplore) {
                    explore = null;
                    data.location = Collection.GetObject<Build>("build_collection");
                }
                
                // The remaining explores cut a 40×40 window from the view's map texture; for
                // example, PosX 63.2 on a 512-wide map gives u = 0.125.
                if (explore != null) {

                    iconImage.rectTransform.sizeDelta = new Vector2(40f, 40f);
                    Vector2 iconSize = iconImage.rectTransform.sizeDelta;

                    var mapWidth = (float)view.textureMap.width;
                    var mapHeight = (float)view.textureMap.height;

                    var slot = explore.GetSlotBySlotId();
                    if (slot != null) {
                        iconImage.texture = view.textureMap;
                        iconImage.uvRect = new Rect(Mathf.Ceil(slot.PosX) / mapWidth, 1f + (Mathf.Ceil(slot.PosY - iconSize.y) / mapHeight), iconSize.x / mapWidth, iconSize.y / mapHeight);
                        icon.gameObject.SetActive(true);
                    }
                }

                else {

                    var spr = Collection.GetIcon(data.location);
                    if (spr == null) { return; }

                    iconImage.texture = spr.texture;
                    var rect = spr.textureRect;
                    // The sprite is fitted into 40×40 with its aspect kept, then its pixel rect is
                    // divided by the texture size to get UVs.
                    if (rect.width > rect.height) {
                        iconImage.rectTransform.sizeDelta = new Vector2(40f, 40f * rect.height / rect.width);
                    } else {
                        iconImage.rectTransform.sizeDelta = new Vector2(40f * rect.width / rect.height, 40f);
                    }

                    rect.x /= spr.texture.width;
                    rect.y /= spr.texture.height;
                    rect.width /= spr.texture.width;
                    rect.height /= spr.texture.height;
                    iconImage.uvRect = rect;

                    icon.gameObject.SetActive(true);
                }
            }
        }
        
        
        public virtual bool IsSameIcon(LogbookViewItemLocation ITEM) {
            
            // The other row is checked for null first: a missing row, data or location counts as
            // different, and so does a null location on this row.
            if (ITEM == null) { return false; }
            if (ITEM.data == null) { return false; }
            if (ITEM.data.location == null) { return false; }
            
            if (data.location != null && data.location == ITEM.data.location) { return true; }
            
            return false;
        }
        
        
        private void CleanUp() {
            
            // character
            
            SpawnPool pool = null;
            PoolManager.Pools.TryGetValue("views", out pool);
            // The character is cleared before it goes back to the pool; without a "views" pool it
            // is destroyed instead.
            if (character != null) {
                character.Clear();
                if (pool != null) {
                    pool.Despawn(character.transform);
                } else {
                    Destroy(character.gameObject);
                }
                character = null;
            }
            
            // UI
            
            if (icon != null) { icon.DOKill(); }
            // The icon tween is stopped and the texture reference dropped, so a reused or
            // destroyed row holds neither.
            if (iconImage != null) { iconImage.texture = null; }
        }
        
        
        public override void Destroy() {
            CleanUp();
            
            base.Destroy();
        }
    }
}
