/*
 * Draws a highlight frame around a footprint of 1, 2, 3 or 4 board tiles. Show clears the previous
 * pieces and spawns corner and edge pieces from Pooler, giving each an offset in tile units and a
 * sprite set. SetPosition later scales those offsets by a per-tile size and places them, either
 * through the board's perspective mapping or directly. SetRed swaps every piece between its normal
 * and red sprite. Init has to run before SetPosition, because the perspective path reads the
 * garden's board.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenBoardBorder : BaseBehaviour
    {

        /// <summary>
        /// Each array goes to a border piece, which shows index 0 normally and index 1 while red,
        /// so an array needs two sprites if SetRed(true) is ever used.
        /// </summary>
        [SerializeField]
        private Sprite[] imageTL;
        [SerializeField]
        private Sprite[] imageTR;
        [SerializeField]
        private Sprite[] imageBL;
        [SerializeField]
        private Sprite[] imageBR;
        [SerializeField]
        private Sprite[] imageV;
        [SerializeField]
        private Sprite[] imageH;

        /// <summary>
        /// Set by Init and used only by SetPosition to reach the board's FromPerspective mapping;
        /// Destroy clears it, so Init has to run again before the border is placed with
        /// perspective.
        /// </summary>
        private GameGarden garden;
        /// <summary>
        /// The pieces currently shown; every Show destroys and rebuilds this list.
        /// </summary>
        private List<GardenBoardBorderItem> items = new List<GardenBoardBorderItem>();

        private Tweener tween;
        private float _size = 14;


        /// <summary>
        /// Stores the garden and hides the border, so nothing is drawn until Show is called.
        /// </summary>
        public void Init(GameGarden garden)
        {
            this.garden = garden;

            Hide();
        }

        /// <summary>
        /// tile_count picks the layout and rotation only matters for 2 and 3 tiles; any other
        /// count, or an unhandled rotation, leaves the border with no pieces. Offsets are in tile
        /// units from the centre of the footprint: for one tile the corners sit at ±0.5, so with a
        /// size of (100, 100) SetPosition puts them 50 units from the centre.
        /// </summary>
        public void Show(int tile_count, int rotation)
        {
            gameObject.SetActive(true);
            // Old pieces are destroyed first so repeated Show calls do not stack frames on top of
            // each other.
            foreach (var item in items)
            {
                item.Destroy();
            }
            items.Clear();

            // Moving to the last sibling draws the frame above the other children of the same
            // parent.
            rectTransform.SetAsLastSibling();

            // New pieces start on sprite 0, so the flag is reset to match; otherwise a following
            // SetRed = true would hit the early return and never turn them red.
            setRed = false;

            // A single tile needs only the four corners at half a tile from the centre.
            if (tile_count == 1)
            {
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, 0.5f), imageTL));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0.5f, 0.5f), imageTR));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, -0.5f), imageBL));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0.5f, -0.5f), imageBR));
            }
            else if (tile_count == 4)
            {
                // A 2x2 block puts corners at ±1 and one edge piece in the middle of each side, H
                // pieces on top and bottom and V pieces on left and right.
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1f, 1f), imageTL));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1f, 1f), imageTR));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1f, -1f), imageBL));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1f, -1f), imageBR));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0f, 1f), imageH));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0f, -1f), imageH));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1f, 0f), imageV));
                items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1f, 0f), imageV));
            }
            else if (tile_count == 2)
            {
                // Rotation 0 is a horizontal 2x1 pair, with corners at x ±1, y ±0.5 and H pieces
                // above and below the centre; every other rotation builds the vertical 1x2 pair
                // with V pieces instead.
                if (rotation == 0)
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0.5f), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 0.5f), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -0.5f), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1f, -0.5f), imageBR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0f, 0.5f), imageH));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0f, -0.5f), imageH));
                }
                else
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, 1), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0.5f, 1), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, -1), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0.5f, -1), imageBR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0.5f, 0), imageV));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, 0), imageV));
                }
            }
            else if (tile_count == 3)
            {
                // Three tiles form an L inside a 2x2 square, and rotation picks the empty cell.
                // Each case places the three outer corners, two pieces at the notch that reuse the
                // missing corner's sprite, an inner corner at (0, 0) and one H and one V piece.
                // For rotation 0 the empty cell is bottom-right: pieces at (0, -1) and (1, 0) use
                // imageBR and the inner corner uses imageTL.
                if (rotation == 0)
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 1), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 1), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), imageBL));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0f, -1), imageBR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 0), imageBR));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 0), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 1), imageH));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0), imageV));
                }
                else if (rotation == 3)
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 1), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, -1), imageBR));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 1), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 0), imageTR));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 0), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, -1), imageH));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0), imageV));
                }
                else if (rotation == 1)
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 1), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 1), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, -1), imageBR));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, -1), imageBL));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 0), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 1), imageH));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 0), imageV));
                }
                else if (rotation == 2)
                {
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 1), imageTR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), imageBL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, -1), imageBR));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 1), imageTL));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0), imageTL));

                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, 0), imageBR));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, -1), imageH));
                    items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(1, 0), imageV));
                }
            }

            // Every Show sets size back to 14.
            size = 14;
        }

        /// <summary>
        /// Remembers the last value applied so SetRed can skip a loop over the pieces when the
        /// value has not changed.
        /// </summary>
        private bool setRed = false;

        /// <summary>
        /// Write-only; each change is passed to every current piece, and pieces spawned by a later
        /// Show start out not red.
        /// </summary>
        public bool SetRed
        {
            set
            {
                if (setRed == value) return;
                setRed = value;
                foreach (var item in items)
                {
                    item.SetRed = value;
                }
            }
        }

        /// <summary>
        /// Plain wrapper over _size with no range check.
        /// </summary>
        public float size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// position moves the whole frame, and each piece's tile offset is scaled by size: a piece
        /// at (1, -0.5) with size (80, 80) gets (80, -40). Nothing happens while the object is
        /// inactive, so a call before Show or after Hide is ignored.
        /// </summary>
        public void SetPosition(Vector2 position, Vector2 perspectivePosition, Vector2 size)
        {
            if (!gameObject.activeSelf) return;

            rectTransform.anchoredPosition = position;
            // Perspective is used only when the frame sits above y = -350. In that case the scaled
            // offset is added to perspectivePosition and mapped through the board into this
            // transform's space; otherwise the scaled offset is used as the local position as it
            // is.
            var perspective = position.y > -350;
            foreach (var item in items)
            {
                var v = Vector2.Scale(item.pos, size);
                if (perspective)
                {
                    item.transform.localPosition = garden.board.FromPerspective(perspectivePosition + v, rectTransform);
                }
                else
                {
                    item.transform.localPosition = v;
                }
            }
        }

        /// <summary>
        /// Destroys every piece and drops the tween and garden references; a later Show rebuilds
        /// the pieces, but Init is needed again before perspective placement.
        /// </summary>
        public void Destroy()
        {
            foreach (var item in items)
            {
                item.Destroy();
            }
            if (tween != null) tween.Kill();
            tween = null;
            items.Clear();
            garden = null;
        }

    }
}
