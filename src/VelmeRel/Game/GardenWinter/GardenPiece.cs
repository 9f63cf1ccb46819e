/*
 * A draggable piece of one to four tile additions laid out in a small grid. The player drags it
 * from a storage slot onto the board or into another storage. Init builds the grid at random, or
 * as a fixed single tile on level 1. Encode and Decode turn the grid into an int array and back.
 * During a drag, OnDrag switches between board-sized and storage-sized tiles through a tweened
 * TileSize, moves the piece with perspective correction and colours the board border red when no
 * drop is possible. OnEndDrag tries every storage, then the board, and otherwise returns the piece
 * to its own storage.
 */
using DG.Tweening;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelmeRel.Game.GardenWinter
{
    [RequireComponent(typeof(CanvasGroup))]
    public class GardenPiece : Poolable, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private GameGarden garden;
        private CanvasGroup canvasGroup;

        [SerializeField] private RectTransform holder;
        [SerializeField] private Sprite[] borders;
        [SerializeField] private Sprite[] borderFills;

        /// <summary>
        /// The storage this piece belongs to. SetSize and the fallback return in OnEndDrag read it,
        /// so it must be set before either runs.
        /// </summary>
        public GardenStorage storage;
        /// <summary>
        /// Indexed as [x, y], that is [column, row]. A null entry is an empty slot, such as the
        /// fourth cell of a three-tile piece.
        /// </summary>
        public GardenTileAddition[,] tiles;
        private int tileCount;
        private int rotation;
        /// <summary>
        /// Resize tween started when the drag crosses between board and storage.
        /// </summary>
        private Tweener tween;

        private bool m_Dragging;
        private PiecePosition piecePosition;

        /// <summary>
        /// Piece centre in board perspective space, refreshed on every drag step and passed to the
        /// border.
        /// </summary>
        public Vector2 dragPositionPersp;
        public Vector2 dragPosition;
        /// <summary>
        /// x and y are the size of one tile. z is the upward lift of the piece above the pointer
        /// while dragging.
        /// </summary>
        private Vector3 tileSize;

        private enum PiecePosition { NONE, STORAGE, BOARD }

        protected override void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            base.Awake();
        }

        public GardenPiece Init(GameGarden garden, GardenPieceBuildType buildType)
        {
            this.garden = garden;

            // Level 1 always gets the tutorial piece, whatever build type is asked for.
            if (garden.model.level.level == 1)
            {
                Build(GardenPieceBuildType.TUTORIAL);
            }
            else
            {
                Build(buildType);
            }

            return this;
        }

        /// <summary>
        /// Rotates the grid a quarter turn, so a [w, h] array becomes [h, w]. The entry at [r, c]
        /// moves to [cols-1-c, r]. For example, in a 2x2 grid the empty slot at [1,1] moves to
        /// [0,1].
        /// </summary>
        private static GardenTileAddition[,] RotateMatrix(GardenTileAddition[,] matrix)
        {
            int rows = matrix.GetLength(0);
            int cols = matrix.GetLength(1);
            GardenTileAddition[,] rotated = new GardenTileAddition[cols, rows];

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    rotated[cols - 1 - c, r] = matrix[r, c];
                }
            }

            return rotated;
        }

        /// <summary>
        /// Layout: tileCount, rotation, then one entry per cell in rows (y outer, x inner), with 0
        /// for an empty cell. The grid is already rotated, so Decode rebuilds it without turning it
        /// again.
        /// </summary>
        public int[] Encode()
        {
            int w = tiles.GetLength(0);
            int h = tiles.GetLength(1);

            List<int> additions = new List<int>();

            additions.Add(tileCount);
            additions.Add(rotation);

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    additions.Add(tiles[x, y] == null ? 0 : (int)tiles[x, y].addition.type);
                }
            }

            return additions.ToArray();
        }

        public void Decode(int[] additions)
        {
            Debug.Log("Decode piece " + this);

            if (tiles != null)
            {
                int cols = tiles.GetLength(0);
                int rows = tiles.GetLength(1);

                for (int x = 0; x < cols; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        var t = tiles[x, y];

                        if (t != null)
                        {
                            t.rectTransform.DOKill();
                            t.Destroy();
                        }
                    }
                }

                tiles = null;
            }

            this.tileCount = additions[0];
            this.rotation = additions[1];

            // The grid size comes from tileCount, and only for 2 does rotation matter. Rotation 0
            // gives a 2x1 grid and any other value gives 1x2, which matches what Build gets after
            // an odd number of turns.
            switch (tileCount)
            {
                case 1:
                    tiles = new GardenTileAddition[1, 1];
                    break;

                case 2:
                    if (rotation == 0)
                    {
                        tiles = new GardenTileAddition[2, 1];
                    }
                    else
                    {
                        tiles = new GardenTileAddition[1, 2];
                    }
                    break;

                case 3:
                case 4:
                    this.tiles = new GardenTileAddition[2, 2];
                    break;
            }

            int w = tiles.GetLength(0);
            int h = tiles.GetLength(1);

            for (int i = 0; i < w * h; i++)
            {
                GardenAdditionType type = GardenAdditionType.NONE;

                // Missing trailing entries and NONE entries both leave the cell empty.
                if (2 + i < additions.Length)
                {
                    type = (GardenAdditionType)additions[2 + i];
                }

                if (type != GardenAdditionType.NONE)
                {
                    // Cell i maps back to x = i % w and y = i / w, which reverses the row order of
                    // Encode.
                    tiles[i % w, Mathf.FloorToInt((float)(i / w))] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(type), false);
                }
            }
        }

        private void Build(GardenPieceBuildType type)
        {
            // Defaults come first; the old tiles are killed and destroyed before the new grid is
            // made.
            this.rotation = 0;
            this.tileCount = 1;

            if (tiles != null)
            {
                int cols = tiles.GetLength(0);
                int rows = tiles.GetLength(1);

                for (int x = 0; x < cols; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        var t = tiles[x, y];

                        if (t != null)
                        {
                            t.rectTransform.DOKill();
                            t.Destroy();
                        }
                    }
                }

                tiles = null;
            }

            if (type == GardenPieceBuildType.TUTORIAL)
            {
                tileCount = 1;
                rotation = 0;
                this.tiles = new GardenTileAddition[1, 1];

                GardenTile tile;
                GardenAdditionType addition = GardenAdditionType.SUN;

                // The tutorial tile is chosen from the first board tile found in the order "F1",
                // "H", "L": SUN for "F1" (which also removes the hand), WORM for "H", and SUN for
                // "L". The hand then animates from the main storage to that tile.
                if ((tile = garden.board.GetTileWithState("F1")) != null)
                {
                    garden.RemoveHand();
                }
                else if ((tile = garden.board.GetTileWithState("H")) != null)
                {
                    addition = GardenAdditionType.WORM;
                }
                else if ((tile = garden.board.GetTileWithState("L")) != null)
                {
                    addition = GardenAdditionType.SUN;
                }

                tiles[0, 0] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(addition), false);

                if (garden.hand != null)
                {
                    garden.hand.Animate(garden.storageMain.rectTransform, tile.rectTransform);
                }
            }
            else if (type == GardenPieceBuildType.RANDOM)
            {
                switch (garden.model.level.GetRandomPiece())
                {
                    case GardenPieceType.TILE_4:
                        this.tileCount = 4;
                        this.rotation = 0;
                        this.tiles = new GardenTileAddition[2, 2];
                        break;

                    case GardenPieceType.TILE_3:
                        this.tileCount = 3;
                        // Three tiles fill cells [0,0], [1,0] and [0,1] of a 2x2 grid. A random 0
                        // to 3 quarter turns then moves where the gap sits.
                        this.rotation = UnityEngine.Random.Range(0, 4);
                        this.tiles = new GardenTileAddition[2, 2];
                        break;

                    case GardenPieceType.TILE_2:
                        this.tileCount = 2;
                        this.tiles = new GardenTileAddition[2, 1];
                        // Two tiles start as 2x1. One turn makes them 1x2.
                        this.rotation = UnityEngine.Random.Range(0, 2);
                        break;

                    case GardenPieceType.TILE_1:
                    default:
                        this.tileCount = 1;
                        this.rotation = 0;
                        this.tiles = new GardenTileAddition[1, 1];
                        break;
                }

                for (int i = 0; i < tileCount; i++)
                {
                    // Fills cells in rows of two: i=0 → [0,0], i=1 → [1,0], i=2 → [0,1], i=3 →
                    // [1,1].
                    tiles[i % 2, Mathf.FloorToInt((float)(i / 2))] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(garden.model.level.GetRandomAddition()), false);
                }

                for (int i = 0; i < rotation; i++)
                {
                    this.tiles = RotateMatrix(this.tiles);
                }
            }
        }

        /// <summary>
        /// Kills a running resize tween first so it can't overwrite the new size. It then centres
        /// the piece in its storage, half the storage width right and half its height down, and
        /// lays out the tiles again.
        /// </summary>
        public void SetSize(Vector2 tileSize, bool showTileBack, bool iconSmall)
        {
            if (tween != null)
            {
                tween.Kill(false);
                tween = null;
            }

            int w = this.tiles.GetLength(0);
            int h = tiles.GetLength(1);

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (tiles[x, y] != null)
                    {
                        tiles[x, y].background.gameObject.SetActive(showTileBack);
                        tiles[x, y].SmallIcon = iconSmall;
                    }
                }
            }

            rectTransform.anchoredPosition = Vector2.Scale(storage.rectTransform.sizeDelta, new Vector2(0.5F, -0.5F));
            TileSize = tileSize;
        }

        /// <summary>
        /// The setter lays out all tiles again. This lets DOTween animate the layout through a
        /// getter and setter pair.
        /// </summary>
        public Vector3 TileSize
        {
            get
            {
                return tileSize;
            }
            set
            {
                tileSize = value;
                UpdateTileSize();
            }
        }

        private void UpdateTileSize()
        {
            int cols = tiles.GetLength(0);
            int rows = tiles.GetLength(1);

            // The piece rectangle is the grid size times the tile size.
            rectTransform.sizeDelta = new Vector2(this.tileSize.x * cols, this.tileSize.y * rows);

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    if (tiles[x, y] == null)
                    {
                        continue;
                    }

                    // Offset of each cell centre from the piece centre, with y flipped because UI
                    // y points up. For example, with 2x2 and 100-unit tiles the offsets are (±50,
                    // ±50), and row 0 lies at +50.
                    Vector2 delta = Vector2.Scale(rectTransform.sizeDelta, new Vector2((x + 0.5F - cols * 0.5F) / cols, -(y + 0.5F - rows * 0.5F) / rows));

                    // Each tile is 2 units smaller than its cell, which leaves a 1-unit gap on
                    // every side.
                    tiles[x, y].rectTransform.sizeDelta = new Vector2(this.tileSize.x - 2f, this.tileSize.y - 2f);

                    // While the piece is dragged above the storage line (y > -305), each offset is
                    // mapped through the board perspective so the tiles match the board's skew.
                    if (rectTransform.anchoredPosition.y > -305f && m_Dragging)
                    {
                        tiles[x, y].rectTransform.anchoredPosition = garden.board.FromPerspective(garden.board.ToPerspective(Vector3.zero, rectTransform) + delta, rectTransform);
                    }
                    else
                    {
                        tiles[x, y].rectTransform.anchoredPosition = delta;
                    }
                }
            }

            garden.board.border.SetPosition(rectTransform.anchoredPosition, dragPositionPersp, tileSize);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags of an active piece start, and only while the game model is
            // running.
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !garden.model.running)
            {
                return;
            }

            rectTransform.DOKill();
            // The piece is reparented to the board, keeping its world position, so it moves in
            // board coordinates. Turning off raycast blocking lets drop targets under the pointer
            // be hit.
            this.transform.SetParent(garden.board.transform, true);
            rectTransform.localScale = Vector3.one;
            SetSize(new Vector2(garden.board.tileSizeX, garden.board.tileSizeY), false, false);

            this.piecePosition = PiecePosition.NONE;
            this.m_Dragging = true;
            this.canvasGroup.interactable = false;
            this.canvasGroup.blocksRaycasts = false;

            this.dragPositionPersp = garden.board.ToPerspective(Vector3.zero, rectTransform);
            this.dragPosition = rectTransform.anchoredPosition;
            garden.board.border.Show(this.tileCount, this.rotation);
            garden.board.border.SetPosition(this.rectTransform.anchoredPosition, this.dragPositionPersp, this.tileSize);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }

            Vector2 localPos;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(garden.board.rectTransform, eventData.position, eventData.pressEventCamera, out localPos))
            {
                return;
            }

            this.dragPosition = localPos;
            // The piece is drawn TileSize.z above the pointer.
            this.rectTransform.anchoredPosition = this.dragPosition + new Vector2(0f, this.tileSize.z);
            this.dragPositionPersp = garden.board.ToPerspective(Vector3.zero, rectTransform);

            PiecePosition newPiecePosition;
            Vector3 newSize;

            if (this.dragPosition.y > -305f)
            {
                newPiecePosition = PiecePosition.BOARD;
                // The lift z is the mean of half the piece height and one tile. For 80-unit tiles
                // that gives 60 for one row and 80 for two rows. Over storage the lift is 0.
                newSize = new Vector3(garden.board.tileSizeX, garden.board.tileSizeY, Mathf.Lerp(garden.board.tileSizeY * this.tiles.GetLength(1) * 0.5f, garden.board.tileSizeY, 0.5F));
            }
            else
            {
                newPiecePosition = PiecePosition.STORAGE;
                newSize = new Vector3(garden.storageMain.iconSize.x, garden.storageMain.iconSize.y, 0f);
            }

            // A resize tween starts only when the piece changes zone, so it isn't restarted on
            // every drag event.
            if (newPiecePosition != this.piecePosition)
            {
                if (this.tween != null)
                {
                    this.tween.Kill(false);
                }

                this.tween = DOTween.To(() => this.TileSize, x => this.TileSize = x, newSize, 0.5F).SetEase(Ease.OutBack).OnComplete(() => { this.tween = null; });
            }

            this.piecePosition = newPiecePosition;
            UpdateTileSize();
            // Any storage that accepts the piece also counts as a valid drop, so the border turns
            // red only when neither the board nor any storage accepts it.
            Droppable r = garden.board.CanDrop(this, true);

            if (r == Droppable.NO)
            {
                foreach (var s in garden.storage)
                {
                    if (s.CanDrop(this))
                    {
                        r = Droppable.YES;
                        break;
                    }
                }
            }

            garden.board.border.SetRed = r == Droppable.NO;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !m_Dragging)
            {
                return;
            }

            this.piecePosition = PiecePosition.NONE;
            this.m_Dragging = false;
            this.canvasGroup.interactable = true;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.alpha = 1f;

            garden.board.border.Hide();

            // Storages are tried before the board. The first storage that accepts the piece takes
            // it.
            foreach (var s in garden.storage)
            {
                if (s.CanDrop(this))
                {
                    s.Drop(this);
                    return;
                }
            }

            if (garden.board.CanDrop(this, false) != Droppable.NO)
            {
                garden.board.Drop(this);
            }
            else
            {
                this.transform.SetParent(this.storage.transform, true);

                // SetSize re-centres the piece, so the drop position is saved and restored. The
                // piece then tweens from there back to the storage centre over 0.4 s.
                Vector2 pos = rectTransform.anchoredPosition;
                SetSize(storage.iconSize, true, storage.iconSmall);
                rectTransform.anchoredPosition = pos;
                rectTransform.DOAnchorPos(Vector2.Scale(storage.rectTransform.sizeDelta, new Vector2(0.5F, -0.5F)), 0.4F);
            }
        }

        /// <summary>
        /// Kills every tween on the piece, its holder and its tiles, then destroys the tiles before
        /// clearing references and returning to the pool.
        /// </summary>
        public override void Destroy()
        {
            if (this.tween != null)
            {
                this.tween.Kill(false);
                this.tween = null;
            }

            holder.DOKill();
            this.storage = null;
            rectTransform.DOKill();
            int w = this.tiles.GetLength(0);
            int h = this.tiles.GetLength(1);

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var t = this.tiles[x, y];

                    if (t != null)
                    {
                        t.rectTransform.DOKill();
                        t.Destroy();
                    }
                }
            }

            this.tiles = null;
            this.garden = null;
            base.Destroy();
        }
    }
}
