/*
 * Draws a person as a stack of UI image layers (body, head, head-with-hat, hand, tool, hat) and
 * sizes its container to fit them. Assigning Person, or calling Refresh, looks up sprites through
 * Collection.GetIcon. A person with LookInfo gets a layered figure with equipment, and one with
 * only IconInfo gets a single body sprite. Refresh then sets each image to its sprite's native
 * size, places every layer from sprite pivots measured against a shared body reference point, and
 * writes the resulting bounds into containerRectTransform and layoutElement. TakeDamage and
 * DealDamage play short DOTween color and position effects on the same images.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

namespace DriftwoodIsland
{
    [ExecuteInEditMode]
    public class CharacterView : BasicView
    {
        /// <summary>
        /// Collection.Flavor as it was when the sprites were last looked up; the Person setter
        /// compares against it.
        /// </summary>
        private string flavor;

        protected Person person;

        [Header("Editor Only")]
        [SerializeField]
        private bool forceBodyOnly = false;

        [Header("Positioning")]
        [SerializeField]
        protected RectTransform containerRectTransform;
        [SerializeField]
        public LayoutElement layoutElement;

        [Header("Body Sprites")]
        [SerializeField]
        protected Sprite bodySprite;
        [SerializeField]
        protected Sprite headSprite;
        [SerializeField]
        protected Sprite hairSprite;
        [SerializeField]
        protected Sprite normalHandSprite;
        [SerializeField]
        protected Sprite toolHandSprite;
        [SerializeField]
        protected Sprite toolSprite;
        [SerializeField]
        protected Sprite hatSprite;

        protected ItemLayout toolLayout;
        protected ItemLayout hatLayout;

        [Header("Body Images")]
        [SerializeField]
        protected Image bodyImage;
        [SerializeField]
        protected Image headImage;
        [SerializeField]
        protected Image headWithHat;
        [SerializeField]
        protected Image handImage;
        [SerializeField]
        protected Image toolImage;
        [SerializeField]
        protected Image hatImage;

        [Header("Damage Effect")]
        [SerializeField]
        protected Color takeDamageColor;

        // ref position
        protected Vector2 bodyRef = new Vector2();
        protected Vector2 headRefBody = new Vector2();
        protected Vector2 headRefHat = new Vector2();
        protected Vector2 hatRef = new Vector2();
        protected Vector2 handRef = new Vector2();
        protected Vector2 toolRef = new Vector2();

        private const float HEAD_STANDARD_HEIGHT = 67;
        private const float BODY_MASK_DIFF_X = 8;
        private const float BODY_MASK_DIFF_Y = 2;

        public RectTransform rectTransform;

        private DG.Tweening.Tweener dealDamageTweener;

        public Person Person
        {
            get
            {
                return person;
            }
            set
            {
                // Reassigning the same person does nothing unless Collection.Flavor has changed
                // since the last assignment, in which case every icon is looked up again.
                if (person == value && flavor == Collection.Flavor)
                {
                    return;
                }
                person = value;
                flavor = Collection.Flavor;
                Refresh();
            }
        }

        /// <summary>
        /// True when the person has no LookInfo but does have IconInfo and is drawn as one body
        /// sprite; every other layer is then hidden and per-layer positioning is skipped.
        /// </summary>
        private bool bodyOnly;

        #region Unity
        protected override void Awake()
        {
            // The cast with `as` yields null when this transform is not a RectTransform.
            rectTransform = transform as RectTransform;
            base.Awake();
        }
        #endregion

        #region Public
        public override void Init()
        {
            // Clears the person and every cached sprite field but leaves the images' own sprites
            // in place; each image is tinted black and its scale reset to one.
            person = null;
            bodySprite = null;
            headSprite = null;
            hairSprite = null;
            normalHandSprite = null;
            toolHandSprite = null;
            toolSprite = null;
            hatSprite = null;

            bodyImage.color = Color.black;
            bodyImage.rectTransform.localScale = Vector2.one;
            headImage.color = Color.black;
            headImage.rectTransform.localScale = Vector2.one;
            headWithHat.color = Color.black;
            headWithHat.rectTransform.localScale = Vector2.one;
            handImage.color = Color.black;
            handImage.rectTransform.localScale = Vector2.one;
            toolImage.color = Color.black;
            toolImage.rectTransform.localScale = Vector2.one;
            hatImage.color = Color.black;
            hatImage.rectTransform.localScale = Vector2.one;
        }

        /// <summary>
        /// Only layers that currently have a sprite flash; see the per-image overload.
        /// </summary>
        public void TakeDamage()
        {
            TakeDamage(bodyImage);
            TakeDamage(headImage);
            TakeDamage(headWithHat);
            TakeDamage(handImage);
            TakeDamage(toolImage);
            TakeDamage(hatImage);

            Shake();
        }

        private void TakeDamage(Image target)
        {
            if (target.sprite != null)
            {
                target.color = Color.black;
                // Killing running tweens first lets a new hit restart the flash instead of mixing
                // with a previous one. The timeline runs grey at 0.1s, red at 0.15s, then back to
                // black over 0.4s from 0.2s, so the flash ends about 0.6s after the hit.
                target.DOKill();
                target.DOColor(new Color(0.7f, 0.7f, 0.7f, 1), 0.05f).SetDelay(0.1f);
                target.DOColor(Color.red, 0.05f).SetDelay(0.15f);
                target.DOColor(Color.black, 0.4f).SetDelay(0.2f);
            }
        }

        public void DealDamage(bool leftSide)
        {
            // Only one punch runs at a time, and calls made while it plays are ignored until
            // OnComplete clears the tweener. The punch pushes +10 on x when leftSide is true and
            // -10 otherwise, over 0.3s with 5 vibrations and 0.6 elasticity.
            if (dealDamageTweener == null)
            {
                dealDamageTweener = transform.DOPunchPosition(new Vector3(leftSide ? 10 : -10, 0, 0), 0.3f, 5, 0.6f).OnComplete(() =>
                {
                    dealDamageTweener = null;
                });
            }
        }

        #endregion

        #region Private
        private void Shake()
        {
        }

        /// <summary>
        /// Runs in four steps: resolve sprites from the person, assign them to images, position the
        /// layers, and size the container. Each step reads fields set by the one before it.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // When person is null the sprite fields keep whatever they last held, so the images
            // show the last stored sprites, or none after Init.
            if (person != null)
            {
                if (person.LookInfo != null)
                {
                    bodyOnly = false;
                    // body part
                    bodySprite = Collection.GetIcon<string>(person.LookInfo.BodyIconId, Collection.IconType.Id);
                    headSprite = Collection.GetIcon<string>(person.LookInfo.HeadIconId, Collection.IconType.Id);
                    hairSprite = Collection.GetIcon<string>(person.LookInfo.HairIconId, Collection.IconType.Id);
                    toolHandSprite = Collection.GetIcon<string>(person.LookInfo.ArmEquipedIconId, Collection.IconType.Id);
                    normalHandSprite = Collection.GetIcon<string>(person.LookInfo.ArmNotEquipedIconId, Collection.IconType.Id);

                    // equip icon
                    if (person.Equipment.Tool != null)
                    {
                        toolSprite = Collection.GetIcon<string>(person.Equipment.Tool.IconInfo.IconId, Collection.IconType.Id);
                        toolLayout = person.Equipment.Tool.Layout;
                    }
                    else
                    {
                        toolSprite = null;
                        toolLayout = ItemLayout.OnLeftHand;
                    }
                    if (person.Equipment.Hat != null)
                    {
                        hatSprite = Collection.GetIcon<string>(person.Equipment.Hat.IconInfo.IconId, Collection.IconType.Id);
                        hatLayout = person.Equipment.Hat.Layout;
                    }
                    else
                    {
                        hatSprite = null;
                        hatLayout = ItemLayout.OnLeftHand;
                    }
                }
                else if (person.IconInfo != null)
                {
                    // Tool and hat sprites are not reset here; they stay hidden because bodyOnly
                    // disables those images below.
                    bodyOnly = true;
                    bodySprite = Collection.GetIcon<string>(person.IconInfo.IconId, Collection.IconType.Id);
                    headSprite = null;
                    hairSprite = null;
                    toolHandSprite = null;
                    normalHandSprite = null;
                }
            }


            // Each image takes its sprite's native size. The body shows whenever it has a sprite,
            // and every other layer also needs bodyOnly to be false.
            bodyImage.sprite = bodySprite;
            bodyImage.gameObject.SetActive(bodyImage.sprite != null);
            DisplayUtil.SetNativeSizeFromSprite(bodyImage, bodyImage.sprite);

            headImage.sprite = headSprite;
            headImage.gameObject.SetActive(headImage.sprite != null && !bodyOnly);
            DisplayUtil.SetNativeSizeFromSprite(headImage, headImage.sprite);

            headWithHat.sprite = hairSprite;
            headWithHat.gameObject.SetActive(headWithHat.sprite != null && !bodyOnly);
            DisplayUtil.SetNativeSizeFromSprite(headWithHat, headWithHat.sprite);

            hatImage.sprite = hatSprite;
            hatImage.gameObject.SetActive(hatImage.sprite != null && !bodyOnly);
            DisplayUtil.SetNativeSizeFromSprite(hatImage, hatImage.sprite);

            toolImage.sprite = toolSprite;
            toolImage.gameObject.SetActive(toolImage.sprite != null && !bodyOnly);
            DisplayUtil.SetNativeSizeFromSprite(toolImage, toolImage.sprite);

            // The hand uses the tool-holding sprite only when a tool sprite is present, and the
            // normal hand otherwise.
            handImage.sprite = toolImage.sprite != null ? toolHandSprite : normalHandSprite;
            handImage.gameObject.SetActive(handImage.sprite != null && !bodyOnly);
            DisplayUtil.SetNativeSizeFromSprite(handImage, handImage.sprite);

            // This block runs only when bodyOnly is false, because bodyOnly becomes true only in
            // the branch where LookInfo is null, so the second clause cannot hold in body-only
            // mode.
            if (!bodyOnly || (person != null && person.LookInfo != null))
            {
                #region Positioning
                #region Body
                if (bodyImage.sprite != null)
                {
                    // The body pivot in pixels is shifted by the mask offsets. For example, pivot
                    // (20, 40) gives bodyRef (28, 42). Each other layer is then placed at bodyRef
                    // minus its own reference point, so their anchor points meet.
                    bodyRef = bodyImage.sprite.pivot;
                    bodyRef = new Vector2(bodyRef.x + BODY_MASK_DIFF_X, bodyRef.y + BODY_MASK_DIFF_Y);
                    bodyImage.gameObject.SetActive(true);
                    bodyImage.rectTransform.anchoredPosition = Vector2.zero;
                }
                else
                {
                    bodyImage.gameObject.SetActive(false);
                }
                #endregion

                #region Hand
                if (toolHandSprite != null && handImage != null)
                {
                    // handRef is taken from whichever hand sprite is assigned. It keeps its last
                    // value when there is no tool-hand sprite, and the tool offset below reads it.
                    handRef = new Vector2(handImage.sprite.pivot.x, handImage.sprite.pivot.y);
                    handImage.rectTransform.anchoredPosition = bodyRef - handRef;
                }
                #endregion

                #region Tool
                if (toolImage != null && toolImage.sprite != null)
                {
                    toolRef = toolImage.sprite.pivot;
                    // The tool pivot is offset by 30 plus the hand's x pivot minus the tool-hand
                    // width on x, and by 32 on y. For example, pivot (5, 10), handRef.x 12 and
                    // tool-hand width 20 give toolRef (27, 42), which with bodyRef (28, 42) places
                    // the tool at (1, 0). This reads toolHandSprite.rect, so a tool sprite expects
                    // a tool-hand sprite.
                    toolRef = new Vector2(toolRef.x + 30 + handRef.x - toolHandSprite.rect.width, toolRef.y + 32);
                    toolImage.rectTransform.anchoredPosition = bodyRef - toolRef;
                }
                #endregion

                #region Tool & Hand sorting
                if (toolImage.sprite != null && handImage.sprite != null)
                {
                    toolImage.gameObject.SetActive(true);
                    // Sibling order sets draw order in UI, with later siblings on top. Index 1
                    // puts the tool low in the stack and index 4 higher; any other layout leaves
                    // the order unchanged.
                    if (toolLayout == ItemLayout.OnLeftHand)
                    {
                        toolImage.transform.SetSiblingIndex(1);
                    }
                    else if (toolLayout == ItemLayout.OnRightHand)
                    {
                        toolImage.transform.SetSiblingIndex(4);
                    }
                }
                else
                {
                    toolImage.gameObject.SetActive(false);
                }
                #endregion

                #region Hat
                if (hatImage.sprite != null)
                {
                    hatImage.gameObject.SetActive(true);
                }
                else
                {
                    hatImage.gameObject.SetActive(false);
                }
                #endregion

                #region HeadWithHat & Head
                if (headSprite != null)
                {
                    // With a hat, x comes from the hair pivot and y drops by HEAD_STANDARD_HEIGHT
                    // minus both pivot heights. For example, head pivot y 30 and hair pivot y 20
                    // give 67 - 20 - 30 = 17, so headRefBody.y becomes 13.
                    headRefBody = headSprite.pivot;

                    if (hatSprite != null)
                    {
                        // compute position based on head with hat
                        headRefBody.x = hairSprite.pivot.x;

                        headRefBody.y -= HEAD_STANDARD_HEIGHT - Mathf.Abs(hairSprite.pivot.y) - Mathf.Abs(headSprite.pivot.y);
                    }
                }

        
                // Without a hair sprite, headRefHat keeps its previous value.
                if (hairSprite != null)
                {
                    headRefHat = hairSprite.pivot;
                }
                #endregion

                // Render HeadWithHat OR Head
                // Render Hat
                if (hatSprite != null)
                {
                    // With a hat, the head is drawn through the hair-with-hat layer, and the plain
                    // head is always hidden.
                    if (headWithHat != null && bodyImage != null && bodyImage.sprite != null && headWithHat.sprite != null)
                    {
                        headWithHat.rectTransform.anchoredPosition = bodyRef - headRefBody;
                        headWithHat.gameObject.SetActive(true);
                    }
                    headImage.gameObject.SetActive(false);

                    if (hatImage != null && hatImage.sprite != null)
                    {
                        hatRef = hatSprite.pivot;
                        // The hat's pivot is aligned to the hair pivot, then moved by the head
                        // layer's position. An odd hair width adds one pixel on x; for example,
                        // width 31 gives 31 % 2 = 1, so the hat shifts right by 1.
                        hatRef.x = (headRefHat.x - hatRef.x) + (hairSprite.rect.width % 2);
                        hatRef.y = headRefHat.y - hatRef.y;

                        hatRef.x += headWithHat.rectTransform.anchoredPosition.x;
                        hatRef.y += headWithHat.rectTransform.anchoredPosition.y;

                        // The width is narrowed by the same odd-pixel remainder that shifted the
                        // hat, so its right edge stays put.
                        hatImage.rectTransform.sizeDelta = new Vector2(hatSprite.rect.width - (hairSprite.rect.width % 2), hatSprite.rect.height);
                        hatImage.rectTransform.anchoredPosition = hatRef;
                    }
                }
                else
                {
                    // Without a hat the plain head uses the same reference point, and the
                    // hair-with-hat layer is always hidden.
                    if (headImage != null && bodyImage != null && bodyImage.sprite != null && headImage.sprite != null)
                    {
                        headImage.rectTransform.anchoredPosition = bodyRef - headRefBody;
                        headImage.gameObject.SetActive(true);
                    }
                    headWithHat.gameObject.SetActive(false);
                }
                #endregion
            }

            #region size
            if (!bodyOnly)
            {
                // Find size
                var head = new List<Image> { headImage, headWithHat, bodyImage, handImage, toolImage };
                // Width comes only from body-list images and height only from head-list images;
                // the hat is in neither list, so it never enlarges the container.
                var body = new List<Image> { bodyImage, handImage, toolImage };
                var all = body.ToList().Concat(head.ToList()).Distinct().ToList();
                // The rect starts inverted so that the first active image sets the bounds.
                Rect rect = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);

                for (int i = 0; i < all.Count; i++)
                {
                    if (!all[i].gameObject.activeSelf)
                        continue;

                    if (!all[i].gameObject.activeSelf)
                        continue;

                    if (body.Contains(all[i]))
                    {
                        // Each anchoredPosition is treated as the image's lower-left corner. For
                        // example, a body at x 0 with width 40 and a tool at x -10 with width 20
                        // give xMin -10 and xMax 40, so the width is 50.
                        rect.xMin = Mathf.Min(all[i].rectTransform.anchoredPosition.x, rect.xMin);
                        rect.xMax = Mathf.Max(all[i].rectTransform.anchoredPosition.x + all[i].rectTransform.rect.width, rect.xMax);
                    }
                    if (head.Contains(all[i]))
                    {
                        rect.yMin = Mathf.Min(all[i].rectTransform.anchoredPosition.y, rect.yMin);
                        rect.yMax = Mathf.Max(all[i].rectTransform.anchoredPosition.y + all[i].rectTransform.rect.height, rect.yMax);
                    }
                }

                // The container and the layout element get the same size, so a parent layout
                // reserves exactly the figure's bounds.
                containerRectTransform.sizeDelta = new Vector2(rect.width, rect.height);
                layoutElement.preferredHeight = rect.height;
                layoutElement.preferredWidth = rect.width;
            }
            else if (bodyImage.sprite != null)
            {
                // Find size
                containerRectTransform.sizeDelta = new Vector2(bodyImage.sprite.rect.width, bodyImage.sprite.rect.height);
                // A body-only figure is sized to its single sprite's pixel rect.
                layoutElement.preferredHeight = bodyImage.sprite.rect.height;
                layoutElement.preferredWidth = bodyImage.sprite.rect.width;
            }

            #endregion //size

        }

        public override void Clear()
        {
            // Only the person reference is dropped; sprites and images keep their current state
            // until the next Refresh or Init.
            base.Clear();
            person = null;
        }
        #endregion
    }

}
