/*
 * Builds and positions an outline around a group of one to four board tiles, made of pooled corner
 * and edge pieces. Show picks a layout from the tile count and rotation and spawns one
 * GardenBoardBorderItem per piece, each with an offset in tile units. SetPosition later scales
 * those offsets by the tile size and places each piece, either directly or through the garden
 * board's perspective mapping. The SetRed setter switches every piece to its alternate sprite, and
 * Destroy returns all pieces to the pool. Init must run before SetPosition, since the perspective
 * path reads the stored garden.
 */
using DG.Tweening;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.Garden {
	public class GardenBoardBorder : BaseBehaviour {

		/// <summary>
		/// Each sprite array is handed to the pieces, which show entry 0 normally and entry 1 when
		/// SetRed is true, so every array needs at least two sprites.
		/// </summary>
		[SerializeField] private Sprite[] imageTL;
		[SerializeField] private Sprite[] imageTR;
		[SerializeField] private Sprite[] imageBL;
		[SerializeField] private Sprite[] imageBR;
		[SerializeField] private Sprite[] imageV;
		[SerializeField] private Sprite[] imageH;

		/// <summary>
		/// Pieces spawned by the latest Show; cleared and refilled on every Show and emptied by
		/// Destroy.
		/// </summary>
		List<GardenBoardBorderItem> items = new List<GardenBoardBorderItem>();
		private GameGarden garden;
		private Tweener tween;
		/// <summary>
		/// Last value pushed to the pieces, which lets the SetRed setter skip repeated values.
		/// </summary>
		private bool setRed;

		public void Init(GameGarden garden) {
			this.garden = garden;

			// Starts hidden; Show is what activates it.
			Hide();
		}
		public void Show(int tile_count, int rotation) {
			this.gameObject.SetActive(true);

			// Returns the previous layout's pieces to the pool before building a new one, so
			// repeated Show calls do not stack outlines.
			foreach (GardenBoardBorderItem item in items) {
				item.Destroy();
			}
			items.Clear();

			// Moves the border to the end of its parent's children, which Unity UI draws last, so
			// it sits on top of its siblings.
			rectTransform.SetAsLastSibling();
			// New pieces start on sprite 0, so the cached flag is reset to match them.
			setRed = false;

			// Offsets are in tile units from the group's center; a single tile has its four
			// corners at ±0.5, so with a 100×100 tile size the top-left piece lands at (-50, 50).
			if (tile_count == 1) {
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, +0.5f), this.imageTL));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0.5f, +0.5f), this.imageTR));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, -0.5f), this.imageBL));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0.5f, -0.5f), this.imageBR));
			} else if (tile_count == 4) {
				// A 2×2 block: corners at ±1 plus one edge piece at the middle of each side.
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +1), this.imageTL));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +1), this.imageTR));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), this.imageBL));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, -1), this.imageBR));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, +1), this.imageH));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, -1), this.imageH));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, 0), this.imageV));
				items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, 0), this.imageV));
			} else if (tile_count == 2) {
				// Rotation 0 lays the pair side by side (corners at x ±1, y ±0.5, with top and
				// bottom edge pieces); any other rotation stacks them vertically with left and
				// right edge pieces instead.
				if (rotation == 0) {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +0.5f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +0.5f), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -0.5f), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, -0.5f), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, +0.5f), this.imageH));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(0, -0.5f), this.imageH));
				} else {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, +1.0f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0.5f, +1f), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, -1.0f), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0.5f, -1.0f), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0.5f, 0), this.imageV));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-0.5f, 0), this.imageV));
				}
			} else if (tile_count == 3) {
				// Three tiles form an L, a 2×2 block missing one quadrant. Each rotation places
				// three outer corners, two corner pieces where the outline steps in, an inner
				// corner at (0,0) that reuses the opposite corner's sprite, and one horizontal and
				// one vertical edge. Rotation 0 leaves out the bottom-right quadrant, 3 the
				// top-right, 1 the bottom-left and 2 the top-left; other rotation values, and tile
				// counts outside 1 to 4, spawn no pieces.
				if (rotation == 0) {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +1f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +1), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -1.0f), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +0), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, +0), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0f, +1f), this.imageH));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +0), this.imageV));
				} else if (rotation == 3) {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +1f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, -1), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, +1.0f), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +0), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -0), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -1f), this.imageH));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +0), this.imageV));
				} else if (rotation == 1) {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +1f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +1), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, -1), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +0), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -1.0f), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, +0), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, +1), this.imageH));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +0), this.imageV));
				} else if (rotation == 2) {
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +1), this.imageTR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, -1), this.imageBL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, -1), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, +1f), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(-1, +0), this.imageTL));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -0), this.imageBR));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+0, -1f), this.imageH));
					items.Add(Pooler.Spawn<GardenBoardBorderItem>("GardenBoardBorderItem", this.transform).Init(new Vector2(+1, +0), this.imageV));
				}
			}

			// Resets the size property to 14 after each layout; inside SetPosition the size
			// parameter hides this property, so that method never reads it.
			size = 14;
		}
		/// <summary>
		/// Write-only; it does nothing when the value is unchanged and otherwise forwards it to
		/// every current piece.
		/// </summary>
		public bool SetRed {
			set {
				if (setRed == value) {
					return;
				}
				setRed = value;
				foreach (GardenBoardBorderItem item in items) {
					item.SetRed = value;
				}
			}
		}

		private float _size = 14;
		public float size {
			get {
				return _size;
			}
			set {
				_size = value;
			}
		}


		public void Hide() {
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// position places the whole border in its parent, while size scales each piece's tile-unit
		/// offset, so offset (1, -0.5) with size (80, 80) becomes (80, -40). Does nothing while the
		/// border is hidden.
		/// </summary>
		public void SetPosition(Vector2 position, Vector2 perspectivePosition, Vector2 size) {
			if (this.gameObject.activeSelf == false) {
				return;
			}
			this.rectTransform.anchoredPosition = (position);
			// Above y = -350 the pieces go through the board's perspective mapping; at or below
			// it, for example at y = -400, they take the plain scaled offsets.
			bool perspective  = position.y > -350;
			foreach (GardenBoardBorderItem item in items) {
				Vector2 pos = Vector2.Scale(item.pos, size);
				if (perspective) {
					// The board's mapping receives perspectivePosition plus the scaled offset,
					// together with this border's rectTransform, and its result becomes the
					// piece's local position.
					item.transform.localPosition = garden.board.FromPerspective(perspectivePosition + pos, this.rectTransform);
				} else {
					item.transform.localPosition = (pos);
				}
			}
		}

		/// <summary>
		/// Returns every piece to the pool, stops any running tween and drops the garden reference;
		/// Init has to run again before the perspective path of SetPosition can be used.
		/// </summary>
		public void Destroy() {
			foreach (var item in items) {
				item.Destroy();
			}
			if (tween != null) {
				tween.Kill();
			}
			tween = null;
			items.Clear();

			garden = null;
		}
	}

}
