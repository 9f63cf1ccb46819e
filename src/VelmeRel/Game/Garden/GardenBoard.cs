/*
 * Runs the play grid of a tile-placement puzzle. A level change on the garden model rebuilds the
 * tile array, centred vertically. Tiles are placed through a two-camera perspective mapping. Drag
 * events go to the piece in main storage, and dropping it applies each of its cells' additions as
 * state transitions, which can award specials for combos. Drops, score updates and finished
 * special effects all end in CheckEndGame, which turns the board and storage into an end-game
 * verdict. The tiles array and the specialActivated flag are shared by all of these, and Init must
 * run before any level update so the listener is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using VelmeRel.Game.Utils;

#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0414

namespace VelmeRel.Game.Garden
{
	/// <summary>
	/// The three drag interfaces exist only so that drags starting on the board are passed on to
	/// the main storage's piece.
	/// </summary>
	public class GardenBoard : BaseBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		#region Fields exposed in inspector

		[SerializeField]
		private Canvas canvasBoard;

		[SerializeField]
		private Camera cameraBoard;

		[SerializeField]
		public bool specialsUseMoves = true;

		[SerializeField]
		public Color borderColorOn;

		[SerializeField]
		public Color borderColorOff;

		[SerializeField]
		private ParticleSystem effectRain;
		/// <summary>
		/// Not serialized: holds the rays effect spawned by the last sun or rainbow special, so a
		/// new one can replace it and Destroy can remove it.
		/// </summary>
		private GardenRays effectRays;

		[SerializeField]
		public float tileSizeX = 50.0f;

		[SerializeField]
		public float tileSizeY = 50.0f;

		[SerializeField]
		public GardenBoardBorder border;

		#endregion

		private GameGarden garden;
		/// <summary>
		/// Rebuilt by every grid CanDrop call: target tiles whose transition would lead to state
		/// "V".
		/// </summary>
		private HashSet<GardenTile> alertTiles = new HashSet<GardenTile>();
		/// <summary>
		/// Scratch list of candidate special additions used only inside Drop.
		/// </summary>
		private List<GardenAddition> comboAddition = new List<GardenAddition>();
		/// <summary>
		/// Tiles from the latest drop whose new state has an auto transition carrying a reward;
		/// their count picks the combo reward.
		/// </summary>
		private HashSet<GardenTile> comboTiles = new HashSet<GardenTile>();
		/// <summary>
		/// True from the moment a special starts until its coroutine applies the transitions;
		/// IsEndGame returns NO_END while it is set.
		/// </summary>
		private bool specialActivated;

		[HideInInspector]
		public GardenTile[,] tiles;
		[HideInInspector]
		public UnityEvent OnTileDrop = new UnityEvent();

		///////////////////////////////////////////////////////////////////
		#region Setup and update

		public void Init(GameGarden garden)
		{
			this.garden = garden;
			border.Init(garden);

			// The camera is placed so the vertical field of view just covers 1.18 times the garden
			// height: distance = half height / tan(half FOV). For a rect height of 1000 and FOV
			// 60, that is 590 / 0.577, about 1022, so z is about -1022.
			var height = garden.rectTransform.rect.height * 1.18f;
			cameraBoard.transform.localPosition = new Vector3(0f, 0f, -height * 0.5f / Mathf.Tan(cameraBoard.fieldOfView * 0.5f * Mathf.Deg2Rad));

			// Ok, since Unity is retarded I just HAVE to use their events as it doesn't seem to be able to stort and invoke items in an order
			// That matches the order of operations they are called in...
			garden.model.OnLevelUpdate.AddListener(this.OnLevelUpdate);
		}

		private void OnLevelUpdate()
		{
			// Old tiles are destroyed before the array is replaced, because the new array no
			// longer references them.
			if(tiles != null)
			{
				for(int x = 0; x < tiles.GetLength(0); ++ x)
				{
					for(int y = 0; y < tiles.GetLength(1); ++ y)
					{
						if(tiles[x, y] == null) continue;
						tiles[x, y].Destroy();
					}
				}
			}

			var level = garden.model.level;

			// With no level loaded the old tiles are gone and the array is left as it was.
			if(level == null) return;

			level.OnScoreUpdate.AddListener(OnScoreUpdate);

			// Only rows emptyStart to emptyEnd inclusive get tiles, which centres the field. With
			// sizeY 9 and fieldY 5, that gives rows 2 to 6.
			int emptyStart = Mathf.RoundToInt((garden.sizeY - level.fieldY) * 0.5f);
			int emptyEnd = level.fieldY + emptyStart - 1;

			// Update the tiles
			List<GardenTile> list = new List<GardenTile>();
			tiles = new GardenTile[garden.sizeX, garden.sizeY];
			for(int y = 0; y < garden.sizeY; ++ y)
			{
				for(int x = 0; x < garden.sizeX; ++ x)
				{
					if(y >= emptyStart && y <= emptyEnd)
					{
						var tile = Pooler.Spawn<GardenTile>("GardenTile", this.transform).Init(garden, garden.GetState("E"));
						// Tile centre in perspective space: column x+0.5 and row -(y+0.5), scaled
						// by the tile size, then mapped into this board's local space.
						tile.rectTransform.anchoredPosition = FromPerspective(new Vector2(x + 0.5f, -y - 0.5f) * new Vector2(tileSizeX, tileSizeY), rectTransform);
						tiles[x, y] = tile;
						list.Add(tile);
					}
				}
			}

			// Assign the "initial" field state
			if(level.level != 1)
			{
				// Level 1 keeps every tile empty. Other levels shuffle the new tiles and hand out
				// initial states in order. With [{A,3},{B,2}], three random tiles become A and the
				// next two become B, stopping early if tiles run out.
				list.Shuffle();

				for(int i = 0; i < level.initialStates.Count && list.Count > 0; i ++)
				{
					var state = garden.GetState(level.initialStates[i].state);

					for (int j = level.initialStates[i].amount; j > 0 && list.Count > 0; j--)
					{
						list[0].ResetBoard(state);
						list.RemoveAt(0);
					}
				}

				list.Clear();
			}

			// Reset state
			specialActivated = false;
		}

		/// <summary>
		/// Recomputes the same positions as OnLevelUpdate without respawning, for when tile size or
		/// the camera mapping has changed.
		/// </summary>
		public void UpdatePositions()
		{
			if(tiles == null) return;

			int sizeX = tiles.GetLength(0);
			int sizeY = tiles.GetLength(1);
			for(int y = 0; y < sizeY; ++ y)
			{
				for(int x = 0; x < sizeX; ++ x)
				{
					if(tiles[x, y] == null) continue;
					tiles[x, y].rectTransform.anchoredPosition = FromPerspective(new Vector2(x + 0.5f, -y - 0.5f) * new Vector2(tileSizeX, tileSizeY), rectTransform);
				}
			}
		}

		private void OnScoreUpdate()
		{
			CheckEndGame();
		}

		/// <summary>
		/// Row-major, comma-separated: a cell is "id", or "id:repeats" when repeats is above 0.
		/// Null tiles and stateless tiles give an empty entry, so a row of A, B with 2 repeats, and
		/// a null cell gives "A,B:2,". Returns null when no board exists.
		/// </summary>
		public string Encode()
		{
			List<string> data = new List<string>();
			if(tiles == null) return null;

			int sizeX = tiles.GetLength(0);
			int sizeY = tiles.GetLength(1);
			for(int y = 0; y < sizeY; ++ y)
			{
				for(int x = 0; x < sizeX; ++ x)
				{
					if(tiles[x, y] == null) data.Add (string.Empty);
					else if(tiles[x, y].state != null)
					{
						if(tiles[x, y].stateRepeats > 0)
						{
							data.Add(tiles[x, y].state.id + ":" + tiles[x, y].stateRepeats);
						}
						else
						{
							data.Add(tiles[x, y].state.id);
						}
					}
					else
					{
						data.Add(string.Empty);
					}
				}
			}

			return string.Join(",", data.ToArray());
		}

		/// <summary>
		/// Reads Encode's order back. It needs a built board, since it reads tiles' dimensions
		/// directly. It stops when entries run out, skips empty entries, null tiles and unknown
		/// ids, and uses 0 repeats when the count doesn't parse.
		/// </summary>
		public void Decode(string data)
		{
			if(data == null) return;

			string[] parts = data.Split(',');
			int sizeX = tiles.GetLength(0);
			int sizeY = tiles.GetLength(1);
			int p = 0;
			for(int y = 0; y < sizeY; ++ y)
			{
				for(int x = 0; x < sizeX; ++ x)
				{
					if(p >= parts.Length) return;
					string part = parts[p++];
					if(tiles[x, y] == null || string.IsNullOrEmpty(part)) continue;
					int repeats = 0;
					if(part.Contains(":"))
					{
						var p2 = part.Split(':');
						part = p2[0];
						if(!int.TryParse(p2[1], out repeats)) repeats = 0;
					}
					GardenState state = garden.GetState(part);
					if(state == null) continue;
					tiles[x, y].ResetBoard(state);
					tiles[x, y].stateRepeats = repeats;
				}
			}
		}

		public GardenTile GetTileWithState(string state_id)
		{
			if(tiles == null) return null;

			// foreach over a 2D array varies y fastest, so the first match is found in
			// column-major order.
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.state.id == state_id)
				{
					return t;
				}
			}

			return null;
		}

		#endregion

		///////////////////////////////////////////////////////////////////
		#region Dragging

		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
		{
			// Only the piece in main storage responds to drags begun on the board.
			if(garden != null && garden.storageMain != null && garden.storageMain.item != null)
			{
				// Let the piece plant
				garden.storageMain.item.OnBeginDrag(eventData);
			}
		}

		void IDragHandler.OnDrag(PointerEventData eventData)
		{
			if(garden != null && garden.storageMain != null && garden.storageMain.item != null)
			{
				// Let the piece plant
				garden.storageMain.item.OnDrag(eventData);
			}
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData)
		{
			if(garden != null && garden.storageMain != null && garden.storageMain.item != null)
			{
				// Let the piece plant
				garden.storageMain.item.OnEndDrag(eventData);
			}
		}

		#endregion

		///////////////////////////////////////////////////////////////////
		#region Special abilities

		public void SpecialRain()
		{
			// The flag is set before the coroutine starts, so end-game checks during the effect
			// stay NO_END.
			specialActivated = true;
			StartCoroutine(DoSpecialRain());
			AudioController.Play("garden_powerup_use");
		}

		private IEnumerator DoSpecialRain()
		{
			if(effectRain != null)
			{
				effectRain.Play();
				yield return new WaitForSeconds(1.5f);
			}

			// An extra frame passes even when there is no rain effect to wait for.
			yield return null;

			specialActivated = false;
			// Water is applied as an inherent transition, so it changes tiles without any drop;
			// empty "E" tiles are skipped.
			var addition = garden.GetAddition(GardenAdditionType.WATER);
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.state.id == "E") continue;
				var transition = t.state.GetInherentTransition(garden, addition, t.stateRepeats);
				if(transition != null) t.TransitionToState(transition);
			}

			// Runs after the flag is cleared so the check can reach a real verdict.
			CheckEndGame();
		}

		public void SpecialSun()
		{
			specialActivated = true;
			StartCoroutine(DoSpecialSun());
			AudioController.Play("garden_powerup_use");
		}

		private IEnumerator DoSpecialSun()
		{
			// A previous rays effect is removed first, so only one exists at a time.
			if(effectRays != null)
			{
				effectRays.Destroy();
				effectRays = null;
			}

			effectRays = Pooler.Spawn<GardenRays>("GardenRays", garden.particles.transform).InitSun();
			yield return new WaitForSeconds(1.5f);

			specialActivated = false;
			var addition = garden.GetAddition(GardenAdditionType.SUN);
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.state.id == "E") continue;
				var transition = t.state.GetInherentTransition(garden, addition, t.stateRepeats);
				if(transition != null) t.TransitionToState(transition);
			}

			CheckEndGame();
		}

		public void SpecialRainbow()
		{
			specialActivated = true;
			StartCoroutine(DoSpecialRainbow());
			AudioController.Play("garden_powerup_use");
		}

		private IEnumerator DoSpecialRainbow()
		{
			if(effectRays != null)
			{
				effectRays.Destroy();
				effectRays = null;
			}

			effectRays = Pooler.Spawn<GardenRays>("GardenRays", garden.particles.transform).InitRainbow();
			yield return new WaitForSeconds(1.5f);

			specialActivated = false;

			var addition0 = garden.GetAddition(GardenAdditionType.WATER);
			var addition1 = garden.GetAddition(GardenAdditionType.SUN);
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.state.id == "E") continue;

				var transition = t.state.GetInherentTransition(garden, addition0, t.stateRepeats);
				// Water is tried first; sun is used only when water gives no transition for that
				// tile.
				if(transition == null) transition = t.state.GetInherentTransition(garden, addition1, t.stateRepeats);

				if(transition != null) t.TransitionToState(transition);
			}

			CheckEndGame();
		}

		/// <summary>
		/// Sets every existing tile back to "E", looping over the garden's size rather than the
		/// array's.
		/// </summary>
		public void ResetTiles()
		{
			for(int y = 0; y < garden.sizeY; ++ y)
			{
				for(int x = 0; x < garden.sizeX; ++ x)
				{
					if(tiles[x, y] == null) continue;
					tiles[x, y].ResetBoard(garden.GetState("E"));
				}
			}
		}

		#endregion

		///////////////////////////////////////////////////////////////////
		#region Utils

		public Vector2 ToPerspective(Vector2 localPoint, RectTransform localTransform)
		{
			// Maps a point from any UI transform, through the front camera to the screen, then
			// through the board camera into the board canvas.
			var screenPoint = RectTransformUtility.WorldToScreenPoint(garden.cameraFront, localTransform.TransformPoint(localPoint));
			Vector2 perspective;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasBoard.transform as RectTransform, screenPoint, cameraBoard, out perspective);
			return perspective;
		}

		/// <summary>
		/// Inverse of ToPerspective: board canvas through the board camera to the screen, then into
		/// localTransform through the front camera.
		/// </summary>
		public Vector2 FromPerspective(Vector2 perspective, RectTransform localTransform)
		{
			var screenPoint = RectTransformUtility.WorldToScreenPoint(cameraBoard, canvasBoard.transform.TransformPoint(perspective));
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(localTransform, screenPoint, garden.cameraFront, out localPoint);
			return localPoint;
		}

		#endregion

		///////////////////////////////////////////////////////////////////
		#region Garden related code

		public EndGameType IsEndGame()
		{
			if(!garden.model.running) return EndGameType.NO_END;

			// If we're using the special, then no end game is reached
			if(specialActivated) return EndGameType.NO_END;

			// First, if there's any transitions going on, we don't have an endgame
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.InTransition) return EndGameType.NO_END;
			}

			// Checked only once no tile is mid-transition, so a win is judged on settled states.
			if(garden.model.level.IsGoalAchieved()) return EndGameType.WIN;

			// Check for specials - in which case we also won't be able to end the game
			bool hasSpecials = false;
			foreach(var t in tiles)
			{
				if(t == null) continue;
				// "SR", "SRB" and "SS" count as special tiles for the decisions below.
				if(t.state.id == "SR" || t.state.id == "SRB" || t.state.id == "SS")
				{
					hasSpecials = true;
					break;
				}
			}

			// Move exhaustion applies only when movesMax is above 0. Special tiles can hold off
			// the end only when specials don't use moves.
			if(garden.model.level.moves <= 0 && garden.model.level.movesMax > 0)
			{
				if(!specialsUseMoves && hasSpecials) return EndGameType.NO_END_HAS_SPECIAL;
				else return EndGameType.NO_MOVES;
			}

			bool hasStorageEmpty = false;
			int storageMainCount = 0;
			int storageSecondaryCount = 0;
			// Counts, per storage kind, every grid origin where its item fits. An empty, activated
			// secondary slot sets hasStorageEmpty instead.
			foreach(var s in garden.storage)
			{
				if(!s.Activated) continue;
				if(s.item == null)
				{
					if(!s.isMain) hasStorageEmpty = true;
					continue;
				}

				for(int x = 0; x < tiles.GetLength(0); x ++)
				{
					for(int y = 0; y < tiles.GetLength(1); y ++)
					{
						var droppable = CanDrop(x, y, s.item, false);
						if(droppable != Droppable.NO)
						{
							if(s.isMain) ++ storageMainCount;
							else ++ storageSecondaryCount;
						}
					}
				}
			}

			// For example, a main piece with no fit and a secondary piece with two fits gives
			// NO_END_HAS_STORAGE.
			if(storageMainCount > 0) return EndGameType.NO_END;
			if(storageSecondaryCount > 0) return EndGameType.NO_END_HAS_STORAGE;
			if(hasStorageEmpty && storageMainCount == 0) return EndGameType.NO_END_STORAGE_EMPTY;
			// Reached only when no stored piece fits anywhere.
			if(hasSpecials && storageMainCount == 0 && storageSecondaryCount == 0) return EndGameType.NO_END_HAS_SPECIAL;
			if(hasSpecials) return EndGameType.NO_END;
			return EndGameType.NO_SPACE;
		}

		/// <summary>
		/// Treats dragPositionPersp as the piece centre and finds the grid cell of its top-left
		/// corner. With 50-unit tiles, a 2x2 piece at (130, -80) gives offsetX round(1.6) = 2 and
		/// offsetY round(0.6) = 1.
		/// </summary>
		public Droppable CanDrop(GardenPiece item, bool addVErmin)
		{
			if(!garden.model.level.HasMoves)
			{
				return Droppable.NO;
			}

			var pos = item.dragPositionPersp;
			var sizeX = item.tiles.GetLength(0);
			var sizeY = item.tiles.GetLength(1);
			int offsetX = Mathf.RoundToInt((pos.x - sizeX * tileSizeX * 0.5f) / tileSizeX);
			int offsetY = Mathf.RoundToInt(-(pos.y + sizeY * tileSizeY * 0.5f) / tileSizeY);

			return CanDrop(offsetX, offsetY, item, addVErmin);
		}

		/// <summary>
		/// Every non-null piece cell must land on an existing tile with a transition for that
		/// cell's addition. A failure ends only the current row's loop, so later rows still add
		/// alerts. The result becomes YES_WITH_VERMIN only when it would otherwise be YES and some
		/// alerts were found.
		/// </summary>
		private Droppable CanDrop(int x, int y, GardenPiece item, bool addVermin)
		{
			alertTiles.Clear();

			Droppable ret = Droppable.YES;
			if(x < 0 || y < 0 || item == null) ret = Droppable.NO;
			else
			{
				var sizeX = item.tiles.GetLength(0);
				var sizeY = item.tiles.GetLength(1);
				for(int yy = 0; yy < sizeY; ++ yy)
				{
					for(int xx = 0; xx < sizeX; ++ xx)
					{
						if(item.tiles[xx, yy] == null) continue;
						GardenStateTransition transition = null;
						if(x + xx >= tiles.GetLength(0) || y + yy >= tiles.GetLength(1) || tiles[x + xx, y + yy] == null ||
						   (transition = tiles[x + xx, y + yy].state.GetTransition(garden, item.tiles[xx, yy].addition, tiles[x + xx, y + yy].stateRepeats)) == null)
						{
							ret = Droppable.NO;
							break;
						}

						if(transition.state == "V") alertTiles.Add(tiles[x + xx, y + yy]);
					}
				}
			}

			// When addVermin is true, HasAlert is shown on exactly the alertTiles and cleared on
			// every other tile.
			if(addVermin)
			{
				foreach(var t in tiles)
				{
					if(t == null) continue;
					t.HasAlert = alertTiles.Contains(t);
				}
			}

			if(ret == Droppable.YES && alertTiles.Count > 0) ret = Droppable.YES_WITH_VERMIN;
			return ret;
		}

		public bool HasState(string stateId)
		{
			foreach(var t in tiles)
			{
				if(t == null) continue;
				if(t.state.id == stateId) return true;
			}
			return false;
		}

		public void ProcessCombos()
		{
		}

		public void Drop(GardenPiece item)
		{
			// Re-validates the drop, so the indexing below can rely on the piece fitting at the
			// same offset.
			if(CanDrop(item, false) == Droppable.NO) return;

			// Clear alerts
			foreach(var t in tiles)
			{
				if(t == null) continue;
				t.HasAlert = false;
			}

			comboTiles.Clear();
			var pos = item.dragPositionPersp;
			var sizeX = item.tiles.GetLength(0);
			var sizeY = item.tiles.GetLength(1);
			int offsetX = Mathf.RoundToInt((pos.x - sizeX * tileSizeX * 0.5f) / tileSizeX);
			int offsetY = Mathf.RoundToInt(-(pos.y + sizeY * tileSizeY * 0.5f) / tileSizeY);

			bool shovelDrop = false, squishDrop = false;
			for(int y = 0; y < sizeY; ++ y)
			{
				for(int x = 0; x < sizeX; ++ x)
				{
					if(item.tiles[x, y] == null) continue;
					var item_addition = item.tiles[x, y].addition;
					var t = tiles[offsetX + x, offsetY + y];
					var transition = t.state.GetTransition(garden, item_addition, t.stateRepeats);
					if(transition == null) continue;

					// Tracks shovel use, and shovel on vermin ("V"), only to pick the drop sound.
					shovelDrop |= item_addition.type == GardenAdditionType.SHOVEL;
					squishDrop |= item_addition.type == GardenAdditionType.SHOVEL && t.state.id == "V";

					t.TransitionToState(transition);

					// Once we've transitioned, we'll want to check
					if(transition == garden.transitionNone) continue;
					var stateTo = garden.GetState(transition.state);
					if(stateTo != null)
					{
						var autoTransition = stateTo.GetAutoTransition();
						if(autoTransition != null && autoTransition.reward != null && autoTransition.reward.Count > 0)
							comboTiles.Add(t);
					}
				}
			}

			// Process combo results
			comboAddition.Clear();
			// Two combo tiles: one of rain or sun, picked at random among those whose unlockLevel
			// is below the current level. The special is granted to the level and set as the auto
			// transition of one combo tile.
			if(comboTiles.Count == 2)
			{
				// Add two specials randomly
				GardenAddition addition;
				addition = garden.GetAddition(GardenAdditionType.SPECIAL_RAIN); if(addition.unlockLevel < garden.model.level.level) comboAddition.Add(addition);
				addition = garden.GetAddition(GardenAdditionType.SPECIAL_SUN); if(addition.unlockLevel < garden.model.level.level) comboAddition.Add(addition);
				if(comboAddition.Count > 0)
				{
					comboAddition.Shuffle();
					foreach(var t in comboTiles)
					{
						garden.model.level.AddSpecial(comboAddition[0]);
						t.SetCustomAutoTransition(garden.GetSpecialTransition(comboAddition[0].type));
						break;
					}

					comboAddition.Clear();
				}
			}
			else if(comboTiles.Count >= 3)
			{
				GardenAddition addition;
				// Three or more combo tiles: rainbow if unlocked, otherwise a random unlocked rain
				// or sun. Exactly four tiles earn two awards; three or five earn one.
				addition = garden.GetAddition(GardenAdditionType.SPECIAL_RAINBOW); if(addition.unlockLevel < garden.model.level.level) comboAddition.Add(addition);
				if(comboAddition.Count == 0)
				{
					// Option: Just add a special rain/sun (chosen randomly)
					addition = garden.GetAddition(GardenAdditionType.SPECIAL_RAIN); if(addition.unlockLevel < garden.model.level.level) comboAddition.Add(addition);
					addition = garden.GetAddition(GardenAdditionType.SPECIAL_SUN); if(addition.unlockLevel < garden.model.level.level) comboAddition.Add(addition);

					comboAddition.Shuffle();
				}

				if(comboAddition.Count > 0)
				{
					int amount = (comboTiles.Count == 4)? 2 : 1;
					foreach(var t in comboTiles)
					{
						garden.model.level.AddSpecial(comboAddition[0]);
						t.SetCustomAutoTransition(garden.GetSpecialTransition(comboAddition[0].type));

						if(-- amount <= 0) break;
					}
				}
			}

			// The storage slot is cleared before CheckEndGame, so the end-game check sees the slot
			// as empty.
			garden.model.AddMove();
			AudioController.Play(squishDrop? "garden_squish" : (shovelDrop? "garden_spray" : "garden_generic"));

			item.storage.ClearTile();
			item.Destroy();

			OnTileDrop.Invoke();
			CheckEndGame();
		}

		/// <summary>
		/// The four NO_END variants never end the game; the three hinted ones trigger a matching
		/// highlight, and every other verdict cancels highlights.
		/// </summary>
		public void CheckEndGame()
		{
			var endGameType = IsEndGame();
			if(endGameType != EndGameType.NO_END
			   && endGameType != EndGameType.NO_END_HAS_SPECIAL
			   && endGameType != EndGameType.NO_END_HAS_STORAGE
			   && endGameType != EndGameType.NO_END_STORAGE_EMPTY)
			{
				garden.EndGame(endGameType);
			}

			if(endGameType == EndGameType.NO_END_HAS_STORAGE)
			{
				garden.TryHighlightingUseStorage();
			}
			else if(endGameType == EndGameType.NO_END_HAS_SPECIAL)
			{
				garden.TryHighlightingSpecials();
			}
			else if(endGameType == EndGameType.NO_END_STORAGE_EMPTY)
			{
				garden.TryHighlightingDragToStorage();
			}
			else
			{
				garden.TryCancelAllHighlights();
			}
		}

		public void RemoveVermin()
		{
			foreach(var t in tiles)
			{
				// Vermin are cleared with the shovel transition.
				if(t != null && t.state.id == "V") t.TransitionToState(garden.transitionShovel);
			}
		}

		public void AddSpecialTile(GardenAdditionType additionType, GardenTile tile)
		{
			tile.TransitionToState(garden.GetSpecialTransition(additionType));
		}

		/// <summary>
		/// Keeps drawing random cells until one is non-null, so it needs a built board with at
		/// least one tile.
		/// </summary>
		public GardenTile GetRandomTile()
		{
			GardenTile tile = null;
			do
			{
				tile = tiles[UnityEngine.Random.Range(0, tiles.GetLength(0)), UnityEngine.Random.Range(0, tiles.GetLength(1))];
			} while(tile == null);

			return tile;
		}

		#endregion

		///////////////////////////////////////////////////////////////////
		#region Cleaning up

		public void Destroy()
		{
			if(effectRays != null)
			{
				effectRays.Destroy();
				effectRays = null;
			}

			border.Destroy();
			if(effectRain != null)
			{
				effectRain.Clear();
				effectRain.Stop();
			}

			comboTiles.Clear();

			garden.model.OnLevelUpdate.RemoveListener(this.OnLevelUpdate);
			if(tiles != null)
			{
				for(int x = 0; x < tiles.GetLength(0); ++ x)
				{
					for(int y = 0; y < tiles.GetLength(1); ++ y)
					{
						if(tiles[x, y] == null) continue;
						tiles[x, y].Destroy();
					}
				}
			}
			tiles = null;
			garden = null;
		}


		#endregion
	}
}
