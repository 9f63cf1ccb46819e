/*
 * Draggable garden piece made of one to four tile additions held in a 2D grid that may be rotated.
 * Init fills the grid through Build, from the level's random piece and addition tables or as a
 * fixed tutorial or shovel tile; Encode and Decode turn the grid into an int array and back. On
 * drag the piece moves under the board and resizes between board and storage tile sizes with a
 * tween. On drop it goes to the first storage that accepts it, else to the board, else it animates
 * back to its own storage. storage must be set before SetSize or a drag runs.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelmeRel.Game.Garden
{
	[RequireComponent(typeof(CanvasGroup))]
	public class GardenPiece : Poolable, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
	{
		private GameGarden garden;

		private CanvasGroup canvasGroup;

		[SerializeField]
		private RectTransform holder;

		[SerializeField]
		private Sprite[] borders;

		[SerializeField]
		private Sprite[] borderFills;

		public GardenStorage storage;

		/// <summary>
		/// Grid indexed [column, row]; null cells are empty parts of the shape, such as the missing
		/// corner of a three-tile piece.
		/// </summary>
		public GardenTileAddition[,] tiles;

		private int tileCount;

		/// <summary>
		/// Number of quarter-turns applied with RotateMatrix when the piece was built.
		/// </summary>
		private int rotation;

		private DG.Tweening.Tweener tween;

		private bool m_Dragging;

		/// <summary>
		/// Piece origin in the board's perspective space, updated every drag step and passed to the
		/// board border.
		/// </summary>
		public Vector2 dragPositionPersp;

		public Vector2 dragPosition;

		/// <summary>
		/// x and y are the tile cell size; z is the upward offset of the piece above the pointer
		/// while dragging.
		/// </summary>
		private Vector3 tileSize;

		private PiecePosition piecePosition;

		protected override void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			base.Awake();
		}

		public GardenPiece Init(GameGarden garden, GardenPieceBuildType buildType)
		{
			this.garden = garden;
			// Level 1 always builds the tutorial piece, whatever buildType is passed.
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
		/// Rotates the grid one quarter-turn into a new [rows, columns] array: cell [i, j] moves to
		/// [rows-1-j, i]. For a 2x2 grid, [0,0] goes to [1,0] and [1,1] goes to [0,1]; a 2x1 grid
		/// becomes 1x2.
		/// </summary>
		private static GardenTileAddition[,] RotateMatrix(GardenTileAddition[,] matrix)
		{
			int length = matrix.GetLength(0);
			int length2 = matrix.GetLength(1);
			GardenTileAddition[,] array = new GardenTileAddition[length2, length];
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length2; j++)
				{
					array[length2 - 1 - j, i] = matrix[i, j];
				}
			}
			return array;
		}

		/// <summary>
		/// Layout: tileCount, rotation, then one addition type per cell with the column index
		/// varying fastest, and 0 for empty cells. A horizontal two-tile piece A,B encodes as [2,
		/// 0, A, B].
		/// </summary>
		public int[] Encode()
		{
			int length = tiles.GetLength(0);
			int length2 = tiles.GetLength(1);
			System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
			list.Add(tileCount);
			list.Add(rotation);
			for (int i = 0; i < length2; i++)
			{
				for (int j = 0; j < length; j++)
				{
					list.Add((tiles[j, i] == null) ? 0 : ((int)tiles[j, i].addition.type));
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Rebuilds the grid shape from tileCount and rotation instead of replaying the rotations,
		/// then fills cells from the array in Encode's order. Missing trailing entries count as
		/// NONE.
		/// </summary>
		public void Decode(int[] additions)
		{
			if (tiles != null)
			{
				foreach (GardenTileAddition gardenTileAddition in tiles)
				{
					if (gardenTileAddition != null)
					{
						gardenTileAddition.rectTransform.DOKill();
						gardenTileAddition.Destroy();
					}
				}
				tiles = null;
			}
			tileCount = additions[0];
			rotation = additions[1];
			// Only counts 1 to 4 produce a grid; the shapes mirror Build, where a two-tile piece
			// with rotation 1 is 1x2 and three- and four-tile pieces are always 2x2.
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
				tiles = new GardenTileAddition[2, 2];
				break;
			}
			int length = tiles.GetLength(0);
			int num = tiles.GetLength(1);
			for (int j = 0; j < length * num; j++)
			{
				GardenAdditionType t = GardenAdditionType.NONE;
				if (2 + j < additions.Length)
				{
					t = (GardenAdditionType)additions[2 + j];
				}
				if (t != GardenAdditionType.NONE)
				{
					// Column j % length and row j / length, e.g. with length 2 entry 3 fills [1,
					// 1].
					tiles[j % length, Mathf.FloorToInt((float)(j / length))] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(t), false);
				}
			}
		}

		private void Build(GardenPieceBuildType type)
		{
			rotation = 0;
			tileCount = 1;
			if (tiles != null)
			{
				foreach (GardenTileAddition gardenTileAddition in tiles)
				{
					if (gardenTileAddition != null)
					{
						gardenTileAddition.rectTransform.DOKill();
						gardenTileAddition.Destroy();
					}
				}
				tiles = null;
			}
			// The tutorial addition depends on which marked tile is on the board, checked in order
			// H3, H2, H1, E; finding H3 also removes the tutorial hand.
			if (type == GardenPieceBuildType.TUTORIAL)
			{
				tileCount = 1;
				rotation = 0;
				tiles = new GardenTileAddition[1, 1];
				GardenTile tileWithState;
				GardenAdditionType t = GardenAdditionType.HIBISKUS;
				if ((tileWithState = garden.board.GetTileWithState("H3")) != null)
				{
					garden.RemoveHand();
				}
				else if ((tileWithState = garden.board.GetTileWithState("H2")) != null)
				{
					t = GardenAdditionType.SUN;
				}
				else if ((tileWithState = garden.board.GetTileWithState("H1")) != null)
				{
					t = GardenAdditionType.WATER;
				}
				else if ((tileWithState = garden.board.GetTileWithState("E")) != null)
				{
					t = GardenAdditionType.HIBISKUS;
				}
				tiles[0, 0] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(t), false);

				if (garden.hand != null)
				{
					// The hand animates from the main storage to the tile that was found.
					garden.hand.Animate(garden.storageMain.rectTransform, tileWithState.rectTransform);
				}
				return;
			}
			if (type == GardenPieceBuildType.SHOVEL)
			{
				tileCount = 1;
				rotation = 0;
				tiles = new GardenTileAddition[1, 1];
				tiles[0, 0] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(GardenAdditionType.SHOVEL), false);
				return;
			}
			if (type == GardenPieceBuildType.RANDOM)
			{
				// A two-tile piece starts as 2x1 and may be rotated once to 1x2; a three-tile
				// piece may be turned 0 to 3 times; the single tile and the 2x2 square are never
				// rotated.
				switch (garden.model.level.GetRandomPiece())
				{
				case GardenPieceType.TILE_1:
				default:
					tileCount = 1;
					rotation = 0;
					tiles = new GardenTileAddition[1, 1];
					break;
				case GardenPieceType.TILE_2:
					tileCount = 2;
					tiles = new GardenTileAddition[2, 1];
					rotation = UnityEngine.Random.Range(0, 2);
					break;
				case GardenPieceType.TILE_3:
					tileCount = 3;
					rotation = UnityEngine.Random.Range(0, 4);
					tiles = new GardenTileAddition[2, 2];
					break;
				case GardenPieceType.TILE_4:
					tileCount = 4;
					rotation = 0;
					tiles = new GardenTileAddition[2, 2];
					break;
				}
				// Cells fill row by row, two per row: [0,0], [1,0], [0,1], [1,1]. A three-tile
				// piece leaves [1,1] empty before rotation, which gives an L shape.
				for (int k = 0; k < tileCount; k++)
				{
					tiles[k % 2, Mathf.FloorToInt((float)(k / 2))] = Pooler.Spawn<GardenTileAddition>("GardenTileAddition", holder).Init(garden, garden.GetAddition(garden.model.level.GetRandomAddition()), false);
				}
				for (int l = 0; l < rotation; l++)
				{
					tiles = RotateMatrix(tiles);
				}
			}
		}

		public void SetSize(Vector2 tileSize, bool showTileBack, bool iconSmall)
		{
			// Kills any running size tween so it cannot overwrite the size set here.
			if (tween != null)
			{
				tween.Kill(false);
				tween = null;
			}
			int length = tiles.GetLength(0);
			int num = tiles.GetLength(1);
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < length; j++)
				{
					if (tiles[j, i] != null)
					{
						tiles[j, i].background.gameObject.SetActive(showTileBack);
						tiles[j, i].SmallIcon = iconSmall;
					}
				}
			}
			// Puts the piece at the centre of its storage: half the storage width right and half
			// its height down.
			rectTransform.anchoredPosition = Vector2.Scale(storage.rectTransform.sizeDelta, new Vector2(0.5f, -0.5f));
			TileSize = tileSize;
		}

		/// <summary>
		/// The setter relays out all tiles, which lets the drag tween animate the size through it.
		/// </summary>
		public Vector3 TileSize
		{
			get
			{
				return this.tileSize;
			}
			set
			{
				this.tileSize = value;
				UpdateTileSize();
			}
		}

		private void UpdateTileSize()
		{
			int length = tiles.GetLength(0);
			int num = tiles.GetLength(1);
			rectTransform.sizeDelta = new Vector2((float)length * tileSize.x, (float)num * tileSize.y);
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < length; j++)
				{
					if (!(tiles[j, i] == null))
					{
						// Offset of each tile's centre from the piece centre: x is
						// tileSize.x*(j+0.5-length/2), so a 2-wide piece puts columns at -0.5 and
						// +0.5 tile widths; y is negated so row 0 is on top.
						Vector2 vector = Vector2.Scale(rectTransform.sizeDelta, new Vector2(((float)j + 0.5f - (float)length * 0.5f) / (float)length, -((float)i + 0.5f - (float)num * 0.5f) / (float)num));
						// Each tile is drawn 2 units smaller than its cell, leaving a gap between
						// tiles.
						tiles[j, i].rectTransform.sizeDelta = new Vector2(tileSize.x - 2f, tileSize.y - 2f);
						// Above y -350 while dragging, the tile offset is applied in the board's
						// perspective space and converted back, so tiles follow the board
						// projection.
						if (rectTransform.anchoredPosition.y > -350f && m_Dragging)
						{
							tiles[j, i].rectTransform.anchoredPosition = garden.board.FromPerspective(garden.board.ToPerspective(Vector3.zero, rectTransform) + vector, rectTransform);
						}
						else
						{
							tiles[j, i].rectTransform.anchoredPosition = vector;
						}
					}
				}
			}
			garden.board.border.SetPosition(rectTransform.anchoredPosition, dragPositionPersp, tileSize);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Only left-button drags on an active piece start while the model is running; the
			// other handlers check m_Dragging, so a refused drag is ignored until it ends.
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !garden.model.running)
			{
				return;
			}
			rectTransform.DOKill();
			// Reparented to the board with its world position kept, so board coordinates and
			// perspective apply.
			base.transform.SetParent(garden.board.transform, true);
			rectTransform.localScale = Vector3.one;
			SetSize(new Vector2(garden.board.tileSizeX, garden.board.tileSizeY), false, false);
			piecePosition = PiecePosition.NONE;
			m_Dragging = true;
			canvasGroup.interactable = false;
			// The piece stops catching raycasts while dragged, so it does not block pointer hits
			// to what lies below.
			canvasGroup.blocksRaycasts = false;
			dragPositionPersp = garden.board.ToPerspective(Vector3.zero, rectTransform);
			dragPosition = rectTransform.anchoredPosition;
			garden.board.border.Show(tileCount, rotation);
			garden.board.border.SetPosition(rectTransform.anchoredPosition, dragPositionPersp, tileSize);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
			{
				return;
			}
			Vector2 vector;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(garden.board.rectTransform, eventData.position, eventData.pressEventCamera, out vector))
			{
				return;
			}
			dragPosition = vector;
			// The piece sits tileSize.z above the pointer; on the board this is half the piece
			// height plus 0.18 tile, e.g. 2 rows of 100 give 118.
			rectTransform.anchoredPosition = dragPosition + new Vector2(0f, this.tileSize.z);
			dragPositionPersp = garden.board.ToPerspective(Vector3.zero, rectTransform);
			PiecePosition piecePosition;
			Vector3 targetSize;
			// y -350 in board space splits the board zone from the storage zone.
			if (dragPosition.y > -350f)
			{
				piecePosition = PiecePosition.BOARD;
				targetSize = new Vector3(garden.board.tileSizeX, garden.board.tileSizeY, (float)tiles.GetLength(1) * garden.board.tileSizeY * 0.5f + garden.board.tileSizeY * 0.18f);
			}
			else
			{
				piecePosition = PiecePosition.STORAGE;
				targetSize = new Vector3(garden.storageMain.iconSize.x, garden.storageMain.iconSize.y, 0f);
			}
			// The size tween starts only when the zone changes, so repeated drag events in the
			// same zone don't restart it.
			if (piecePosition != this.piecePosition)
			{
				if (tween != null)
				{
					tween.Kill(false);
				}
				tween = DG.Tweening.DOTween.To(() => this.TileSize, delegate(Vector3 X)
				{
					this.TileSize = X;
				}, targetSize, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
				{
					this.tween = null;
				});
			}
			this.piecePosition = piecePosition;
			UpdateTileSize();
			Droppable droppable = garden.board.CanDrop(this, true);
			// When the board refuses the piece, stale alerts on board tiles are cleared, and the
			// border shows red only if no storage accepts it either.
			if (droppable == Droppable.NO)
			{
				GardenTile[,] boardTiles = garden.board.tiles;
				int length = boardTiles.GetLength(0);
				int num = boardTiles.GetLength(1);
				for (int i = 0; i < length; i++)
				{
					for (int j = 0; j < num; j++)
					{
						GardenTile gardenTile = boardTiles[i, j];
						if (!(gardenTile == null))
						{
							gardenTile.HasAlert = false;
						}
					}
				}
				foreach (GardenStorage gardenStorage in garden.storage)
				{
					if (gardenStorage.CanDrop(this))
					{
						droppable = Droppable.YES;
						break;
					}
				}
			}
			garden.board.border.SetRed = (droppable == Droppable.NO);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !m_Dragging)
			{
				return;
			}
			piecePosition = PiecePosition.NONE;
			m_Dragging = false;
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
			canvasGroup.alpha = 1f;
			garden.board.border.Hide();
			// Drop targets are tried in order: any accepting storage, then the board.
			foreach (GardenStorage gardenStorage in garden.storage)
			{
				if (gardenStorage.CanDrop(this))
				{
					gardenStorage.Drop(this);
					return;
				}
			}
			if (garden.board.CanDrop(this, false) != Droppable.NO)
			{
				garden.board.Drop(this);
				return;
			}
			base.transform.SetParent(storage.transform, true);
			// SetSize moves the piece to the storage centre, so the drop position is kept and
			// restored to let it slide back over 0.4 s.
			Vector2 anchoredPosition = rectTransform.anchoredPosition;
			SetSize(storage.iconSize, true, storage.iconSmall);
			rectTransform.anchoredPosition = anchoredPosition;
			rectTransform.DOAnchorPos(Vector2.Scale(storage.rectTransform.sizeDelta, new Vector2(0.5f, -0.5f)), 0.4f, false);
		}

		public override void Destroy()
		{
			if (tween != null)
			{
				tween.Kill(false);
				tween = null;
			}
			holder.DOKill();
			storage = null;
			rectTransform.DOKill();
			// Expects tiles to be set, as Init or Decode leave it.
			foreach (GardenTileAddition gardenTileAddition in tiles)
			{
				if (gardenTileAddition != null)
				{
					gardenTileAddition.rectTransform.DOKill();
					gardenTileAddition.Destroy();
				}
			}
			tiles = null;
			garden = null;
			base.Destroy();
		}

		/// <summary>
		/// Zone the pointer was last in; NONE after begin and end so the next drag step always
		/// starts a size tween.
		/// </summary>
		private enum PiecePosition
		{
			NONE,
			STORAGE,
			BOARD
		}
	}
}
