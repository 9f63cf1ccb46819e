/*
 * Displays a built camp item placed on a slot. Refresh loads the icon sprite by id, sizes it and
 * offsets it by its pivot, and on its first run plays a one-off cloud animation before revealing
 * the image. The first run means while canAnimate is set and nothing has animated yet, as after
 * creation or Clear. The Slot setter and Refresh both position the view from the slot, raised by a
 * fixed 416 on y. Clear resets the flags and the slot so a reused view animates again.
 */
using System.Collections;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland {
    public class CampItemView : BasicLocationView<Build> {
        public Image image;

        public bool canAnimate = true;
        /// <summary>
        /// isAnimating stops Refresh from re-enabling the image while Smoke keeps it hidden.
        /// didAnimate stops a second run.
        /// </summary>
        bool isAnimating = false, didAnimate = false;

        protected Slot slot;

        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------
        public Slot Slot {
            get { return slot; }

            set {
                slot = value;
                MoveToSlot();
            }
        }

        // ---------------------------------------------------------------------
        // Methods
        // ---------------------------------------------------------------------
        public override void Init() {
            base.Init();

            image.enabled = false;
        }

        public override void Refresh() {
            base.Refresh();

            // Only the campfire item runs its AnimationView; every other item has it disabled.
            this.GetComponent<AnimationView>().enabled = this.model.IconInfo.IconId == "build_campfire";

            if (image.sprite != Collection.GetIcon<string>(model.IconInfo.IconId, Collection.IconType.Id)) {
                image.sprite = Collection.GetIcon<string>(model.IconInfo.IconId, Collection.IconType.Id);

                // An unknown icon id returns here, which skips both the animation and the slot
                // positioning.
                if (image.sprite == null) {
                    return;
                }

                DisplayUtil.SetNativeSizeFromSprite(image, image.sprite);

                // Moving by the negative pivot puts the sprite's pivot at the view's origin. For
                // example, a pivot of (32, 8) places the image at (-32, -8).
                image.rectTransform.anchoredPosition = new Vector2(-image.sprite.pivot.x, -image.sprite.pivot.y);
            }

            if (canAnimate && !didAnimate) {
                canAnimate = false;
                didAnimate = true;
                isAnimating = true;

                StartCoroutine(Smoke());
            } else if (!isAnimating) {
                image.enabled = true;
            }

            MoveToSlot();
        }

        // ---------------------------------------------------------------------
        public void MoveToSlot() {
            if (slot != null) {
                this.rectTransform.anchoredPosition = new Vector2(Slot.PosX, 416 + slot.PosY);
            }
        }

        public IEnumerator Smoke() {
            image.enabled = false;

            var cloudPrefab = Resources.Load<GameObject>("CloudAnimation");

            if (cloudPrefab == null) {
                yield break;
            }

            var cloud = Instantiate(cloudPrefab, image.transform);

            if (cloud == null) {
                yield break;
            }

            (cloud.transform as RectTransform).anchoredPosition = Vector2.zero;
            (cloud.transform as RectTransform).localScale = Vector3.one;

            // The image reappears after half a second while the cloud keeps playing. The cloud is
            // destroyed 2.4 seconds later, about 2.9 seconds after the start.
            yield return new WaitForSeconds(0.5f);

            image.enabled = true;
            isAnimating = false;

            yield return new WaitForSeconds(2.4f);

            Destroy(cloud);

            cloud = null;
            cloudPrefab = null;

            yield return null;
        }

        // ---------------------------------------------------------------------
        public override void Clear() {
            base.Clear();

            canAnimate = true;
            didAnimate = false;
            isAnimating = false;
            slot = null;
        }
    }
}
