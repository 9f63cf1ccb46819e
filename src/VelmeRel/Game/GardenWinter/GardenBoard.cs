/*
 * Runs the winter garden's tile grid. Whenever the model reports a level change it builds tiles
 * from a field mask and the level's initial states. It checks and applies dropped pieces, and it
 * runs the rain, sun and rainbow specials. A piece's drag position becomes a top-left grid cell,
 * and each occupied cell of the piece must land on a tile whose state has a transition for that
 * cell's addition. Tile positions are projected from the board camera's space into the front
 * camera's space every frame. Init must run before anything else, and Destroy releases tiles,
 * effects and the level listener.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using System;
using UnityEngine.Events;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Also receives drag events that start on the board and hands them to the piece in main
    /// storage.
    /// </summary>
    public class GardenBoard : BaseBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private Canvas canvasBoard;
        [SerializeField] private Camera cameraBoard;

        /// <summary>
        /// Invoked near the end of Drop, after the piece has been cleared from its storage and
        /// destroyed and before the end-of-game check.
        /// </summary>
        [HideInInspector] public UnityEvent OnTileDrop = new UnityEvent();

        /// <summary>
        /// Read only by IsEndGame: when false, special tiles left on the board keep the game going
        /// after the moves run out.
        /// </summary>
        [SerializeField] public bool specialsUseMoves = true;

        /// <summary>
        /// Cell size in board-canvas space; cell (x, y) is centred at ((x + 0.5) * tileSizeX, -(y +
        /// 0.5) * tileSizeY), so rows go down as y grows; with 50 x 50, cell (2, 1) sits at (125,
        /// -75).
        /// </summary>
        [SerializeField] public float tileSizeX = 50;
        [SerializeField] public float tileSizeY = 50;

        [SerializeField] public Color borderColorOn;
        [SerializeField] public Color borderColorOff;

        [SerializeField] private ParticleSystem effectRain;
        private GardenRays effectRays;

        [SerializeField] public GardenBoardBorder border;
        private GameGarden garden;

        /// <summary>
        /// Indexed [x, y]; a null entry is a hole where the field mask is false, and every loop
        /// over the grid skips nulls.
        /// </summary>
        [HideInInspector] public GardenTile[,] tiles;
        /// <summary>
        /// Cleared at the start of each cell check; a non-empty set turns a YES result into
        /// YES_WITH_VERMIN.
        /// </summary>
        private HashSet<GardenTile> alertTiles = new HashSet<GardenTile>();
        private List<GardenAddition> comboAddition = new List<GardenAddition>();
        /// <summary>
        /// Tiles whose transition during the current Drop had spawnSpecial set; two or more of them
        /// trigger the combo reward.
        /// </summary>
        private HashSet<GardenTile> comboTiles = new HashSet<GardenTile>();
        /// <summary>
        /// Set while a special's effect delay runs, so IsEndGame reports NO_END until the special's
        /// transitions have been applied.
        /// </summary>
        public bool specialActivated = false;
        public int dropId = 0;

        /// <summary>
        /// Places the board camera so that its vertical field of view spans 1.18 times the garden's
        /// rect height: distance = (h / 2) / tan(fov / 2). For example, a rect 1000 high with a 60
        /// degree fov gives h = 1180 and z of about -1022.
        /// </summary>
        public void Init(GameGarden garden)
        {
            this.garden = garden;

            border.Init(garden);

            float height = garden.rectTransform.rect.height * 1.18f;
            cameraBoard.transform.localPosition = new Vector3(0, 0, -height * .5f / Mathf.Tan(cameraBoard.fieldOfView * .5f * Mathf.Deg2Rad));

            garden.model.OnLevelUpdate.AddListener(OnLevelUpdate);
        }

        /// <summary>
        /// Rebuilds the grid for the model's current level, destroying any existing tiles first.
        /// When the level is null it returns after that cleanup.
        /// </summary>
        private void OnLevelUpdate()
        {
            if (tiles != null)
            {
                for (int x = 0; x < tiles.GetLength(0); x++)
                {
                    for (int y = 0; y < tiles.GetLength(1); y++)
                    {
                        if (tiles[x, y] == null)
                            continue;
                        tiles[x, y].Destroy();
                    }
                }
            }

            GardenLevel level = garden.model.level;
            if (level == null) return;
            level.OnScoreUpdate.AddListener(OnScoreUpdate);

            bool[] field;
            // A field type missing from garden.fields falls back to the "F" mask.
            if (!garden.fields.TryGetValue(level.fieldType, out field))
                field = garden.fields["F"];

            List<GardenTile> freeTiles = new List<GardenTile>();
            tiles = new GardenTile[garden.sizeX, garden.sizeY];
            for (int y = 0; y < garden.sizeY; y++)
            {
                for (int x = 0; x < garden.sizeX; x++)
                {
                    // The mask is row-major; with sizeX 7, cell (3, 2) reads index 17. Indexes
                    // past the mask's end become holes.
                    int ind = y * garden.sizeX + x;
                    if (ind >= field.Length || !field[ind]) continue;

                    // Every tile starts pooled in state "L" and is then overridden by a fixed
                    // initial state, if one is given for its cell.
                    GardenTile tile = Pooler.Spawn<GardenTile>("GardenTile", transform).Init(garden, garden.GetState("L"));
                    tile.rectTransform.anchoredPosition = FromPerspective(new Vector2((x + 0.5f) * tileSizeX, -(y + 0.5f) * tileSizeY), rectTransform);
                    tiles[x, y] = tile;

                    bool free = true;
                    foreach (GardenLevelState state in level.initialStates)
                    {
                        if (state.x != x || state.y != y) continue;
                        free = false;
                        GardenState gardenState = garden.GetState(state.state);
                        // A positive value becomes the tile's repeat target; otherwise -1 is
                        // passed.
                        tile.ResetBoard(gardenState, 0, state.value > 0 ? state.value : -1);
                        break;
                    }

                    if (free) freeTiles.Add(tile);
                }
            }

            // Initial states with x == -1 are scattered over the tiles that got no fixed state,
            // except on level 1. Each such state claims up to its amount from the front of the
            // shuffled list, and placement stops once no free tiles remain.
            if (level.level != 1)
            {
                Utilities.Shuffle(freeTiles);
                for (int i = 0; i < level.initialStates.Count && freeTiles.Count > 0; i++)
                {
                    if (level.initialStates[i].x != -1) continue;

                    GardenState gardenState = garden.GetState(level.initialStates[i].state);
                    for (int a = level.initialStates[i].amount; a > 0 && freeTiles.Count > 0; a--)
                    {
                        freeTiles[0].ResetBoard(gardenState, 0, level.initialStates[i].value > 0 ? level.initialStates[i].value : -1);
                        freeTiles.RemoveAt(0);
                    }
                }
                freeTiles.Clear();
            }

            specialActivated = false;
        }


        /// <summary>
        /// Runs every frame from Update, because the projection depends on both cameras and
        /// transforms, which may move.
        /// </summary>
        public void UpdatePositions()
        {
            if (tiles == null) return;

            int rangeX = tiles.GetLength(0);
            int rangeY = tiles.GetLength(1);

            for (int y = 0; y < rangeY; y++)
            {
                for (int x = 0; x < rangeX; x++)
                {
                    if (tiles[x, y] == null) continue;

                    tiles[x, y].rectTransform.anchoredPosition = FromPerspective(new Vector2((x + 0.5f) * tileSizeX, -(y + 0.5f) * tileSizeY), rectTransform);
                }
            }
        }

        private void Update()
        {
            UpdatePositions();
        }

        private void OnScoreUpdate()
        {
            CheckEndGame();
        }

        /// <summary>
        /// Serialises the grid row by row as comma-separated entries, one per cell, with an empty
        /// entry for holes. A tile is written as "id" when its repeat target is below 0, as
        /// "id:repeats" when the target is 0, and as "id:repeats:target" when it is positive; e.g.
        /// state C with 2 repeats and target 3 gives "C:2:3". Returns null when there is no grid.
        /// </summary>
        public string Encode()
        {
            List<string> list = new List<string>();
            if (tiles == null) return null;

            int rangeX = tiles.GetLength(0);
            int rangeY = tiles.GetLength(1);

            for (int y = 0; y < rangeY; y++)
            {
                for (int x = 0; x < rangeX; x++)
                {
                    if (tiles[x, y] == null)
                    {
                        list.Add(string.Empty);
                    }
                    else if (tiles[x, y].state != null)
                    {
                        string str = tiles[x, y].state.id;
                        if (tiles[x, y].stateRepeatsTarget >= 0)
                        {
                            str += ":" + tiles[x, y].stateRepeats;
                            if (tiles[x, y].stateRepeatsTarget > 0)
                                str += ":" + tiles[x, y].stateRepeatsTarget;
                        }
                        list.Add(str);
                    }
                    else list.Add(string.Empty);
                }
            }

            return string.Join(",", list.ToArray());
        }

        /// <summary>
        /// Reads entries in Encode's order into an already-built grid, stopping early if the string
        /// has fewer entries than cells. Holes, empty entries and unknown state ids leave the tile
        /// unchanged.
        /// </summary>
        public void Decode(string data)
        {
            if (data == null) return;

            string[] list = data.Split(new char[] { ',' });
            int rangeX = tiles.GetLength(0);
            int rangeY = tiles.GetLength(1);
            int ind = 0;

            for (int y = 0; y < rangeY; y++)
            {
                for (int x = 0; x < rangeX; x++)
                {
                    if (ind >= list.Length) return;
                    string value = list[ind++];

                    if (tiles[x, y] == null || string.IsNullOrEmpty(value)) continue;
                    int repeat = 0;
                    int repeatMax = -1;
                    if (value.Contains(":"))
                    {
                        string[] parts = value.Split(new char[] { ':' });
                        value = parts[0];
                        // A missing or unparsable repeat count becomes 0 and a missing target
                        // becomes -1, so "C:2" loads with target -1.
                        if (parts.Length < 2 || !int.TryParse(parts[1], out repeat)) repeat = 0;
                        if (parts.Length < 3 || !int.TryParse(parts[2], out repeatMax)) repeatMax = -1;
                    }

                    GardenState state = garden.GetState(value);
                    if (state == null) continue;
                    tiles[x, y].ResetBoard(state, repeat, repeatMax);
                }
            }
        }

        /// <summary>
        /// Returns the first match in the array's enumeration order, where x is the outer index and
        /// y the inner one.
        /// </summary>
        public GardenTile GetTileWithState(string state_id)
        {
            if (tiles == null) return null;

            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == state_id)
                    return tile;
            }

            return null;
        }

        #region Dragging

        /// <summary>
        /// These handlers forward to the piece held in main storage, so a drag that begins on the
        /// board moves that piece. They do nothing when storage is empty.
        /// </summary>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (garden != null && garden.storageMain != null && garden.storageMain.item != null)
            {
                garden.storageMain.item.OnBeginDrag(eventData);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (garden != null && garden.storageMain != null && garden.storageMain.item != null)
            {
                garden.storageMain.item.OnDrag(eventData);
            }
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (garden != null && garden.storageMain != null && garden.storageMain.item != null)
            {
                garden.storageMain.item.OnEndDrag(eventData);
            }
        }
        #endregion


        #region Specials

        /// <summary>
        /// Sets specialActivated before the coroutine starts, so end checks made during the effect
        /// delay return NO_END.
        /// </summary>
        public void SpecialRain()
        {
            specialActivated = true;
            StartCoroutine(DoSpecialRain());
            AudioController.Play("garden_powerup_use");
        }

        /// <summary>
        /// Waits 1.5 s only if a rain effect exists, then one more frame. It clears
        /// specialActivated before applying the water addition's inherent transition to every tile
        /// not in state "L", so that the final CheckEndGame can end the game.
        /// </summary>
        IEnumerator DoSpecialRain()
        {
            if (effectRain != null)
            {
                effectRain.Play();
                yield return new WaitForSeconds(1.5f);
            }
            yield return null;

            specialActivated = false;

            GardenAddition addition = garden.GetAddition(GardenAdditionType.WATER);

            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == "L") continue;

                GardenStateTransition rule = tile.state.GetInherentTransition(garden, addition, tile);
                if (rule != null)
                {
                    tile.TransitionToState(rule);
                }
            }

            CheckEndGame();
        }


        public void SpecialSun()
        {
            specialActivated = true;
            StartCoroutine(DoSpecialSun());
            AudioController.Play("garden_powerup_use");
        }

        /// <summary>
        /// Replaces any running rays effect with a new sun effect, waits 1.5 s, then applies the
        /// sun addition's inherent transitions to every tile not in state "L".
        /// </summary>
        IEnumerator DoSpecialSun()
        {
            if (effectRays != null)
            {
                effectRays.Destroy();
                effectRays = null;
            }
            effectRays = Pooler.Spawn<GardenRays>("GardenRays", garden.particles.transform).InitSun();

            yield return new WaitForSeconds(1.5f);
            specialActivated = false;

            GardenAddition addition = garden.GetAddition(GardenAdditionType.SUN);

            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == "L") continue;

                GardenStateTransition rule = tile.state.GetInherentTransition(garden, addition, tile);
                if (rule != null)
                {
                    tile.TransitionToState(rule);
                }
            }

            CheckEndGame();
        }


        public void SpecialRainbow()
        {
            specialActivated = true;
            StartCoroutine(DoSpecialRainbow());
            AudioController.Play("garden_powerup_use");
        }

        /// <summary>
        /// Tries the water transition first and uses sun only when water gives none. Tiles in "L"
        /// or "SRB" are skipped.
        /// </summary>
        IEnumerator DoSpecialRainbow()
        {
            if (effectRays != null)
            {
                effectRays.Destroy();
                effectRays = null;
            }
            effectRays = Pooler.Spawn<GardenRays>("GardenRays", garden.particles.transform).InitRainbow();


            yield return new WaitForSeconds(1.5f);
            specialActivated = false;

            GardenAddition addition0 = garden.GetAddition(GardenAdditionType.WATER);
            GardenAddition addition1 = garden.GetAddition(GardenAdditionType.SUN);

            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == "L") continue;
                if (tile.state.id == "SRB") continue;

                GardenStateTransition rule = tile.state.GetInherentTransition(garden, addition0, tile);
                if (rule == null)
                    rule = tile.state.GetInherentTransition(garden, addition1, tile);
                if (rule != null)
                {
                    tile.TransitionToState(rule);
                }
            }

            CheckEndGame();
        }


        /// <summary>
        /// Returns every tile to "L" with 0 repeats and target -1. It walks garden.sizeX by sizeY,
        /// which matches the grid as built in OnLevelUpdate.
        /// </summary>
        public void ResetTiles()
        {
            for (int y = 0; y < garden.sizeY; y++)
            {
                for (int x = 0; x < garden.sizeX; x++)
                {
                    if (tiles[x, y] == null) continue;
                    tiles[x, y].ResetBoard(garden.GetState("L"), 0, -1);
                }
            }
        }

        /// <summary>
        /// Sends tiles in T1 or T2 through the garden's reset transition.
        /// </summary>
        public void RemoveTrees()
        {
            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == "T1" || tile.state.id == "T2")
                {
                    tile.TransitionToState(garden.transitionReset);
                }
            }
        }

        #endregion


        #region Drop Logic

        /// <summary>
        /// Maps a point local to localTransform, as seen by the front camera, into the board
        /// canvas's local space as seen by the board camera, by way of a screen point.
        /// FromPerspective is the inverse and is used to place tiles.
        /// </summary>
        public Vector2 ToPerspective(Vector2 localPoint, RectTransform localTransform)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(garden.cameraFront, localTransform.TransformPoint(localPoint));
            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasBoard.transform as RectTransform, screenPoint, cameraBoard, out point);
            return point;
        }

        public Vector2 FromPerspective(Vector2 perspective, RectTransform localTransform)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cameraBoard, canvasBoard.transform.TransformPoint(perspective));
            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(localTransform, screenPoint, garden.cameraFront, out point);
            return point;
        }

        /// <summary>
        /// The order of checks matters. Any running special or tile in transition gives NO_END. The
        /// goal is tested before moves, so a win on the last move beats NO_MOVES. Special tiles are
        /// "SR", "SRB" and "SS". With movesMax of 0 or less the move limit is never checked.
        /// Otherwise NO_SPACE is returned only when no item in any activated storage fits anywhere.
        /// </summary>
        public EndGameType IsEndGame()
        {
            if (!garden.model.running) return EndGameType.NO_END;
            if (specialActivated) return EndGameType.NO_END;

            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;
                if (tile.InTransition) return EndGameType.NO_END;
            }

            if (garden.model.level.IsGoalAchieved())
                return EndGameType.WIN;

            bool anySpecial = false;
            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;
                if (tile.state.id == "SR" || tile.state.id == "SRB" || tile.state.id == "SS")
                {
                    anySpecial = true;
                    break;
                }
            }

            if (garden.model.level.moves <= 0 && garden.model.level.movesMax > 0)
            {
                // special after last move !!!
                if (!specialsUseMoves && anySpecial)
                {
                    return EndGameType.NO_END;
                }

                return EndGameType.NO_MOVES;
            }

            if (anySpecial)
                return EndGameType.NO_END;

            foreach (GardenStorage storage in garden.storage)
            {
                if (!storage.Activated) continue;
                if (storage.item == null) continue;

                for (int x = 0; x < tiles.GetLength(0); x++)
                {
                    for (int y = 0; y < tiles.GetLength(1); y++)
                    {
                        if (CanDrop(x, y, storage.item, false) != Droppable.NO) return EndGameType.NO_END;
                    }
                }
            }

            return EndGameType.NO_SPACE;
        }

        /// <summary>
        /// Tries every cell as the piece's top-left origin; false without a grid or a piece.
        /// </summary>
        public bool CanDropAnywhere(GardenPiece item)
        {
            if (tiles == null || item == null) return false;

            for (int x = 0; x < tiles.GetLength(0); x++)
            {
                for (int y = 0; y < tiles.GetLength(1); y++)
                {
                    if (CanDrop(x, y, item, false) != Droppable.NO) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts the piece's centre in board space to its top-left cell. For a 2 x 2 piece with
        /// 50-unit tiles at (150, -100): dropX = round((150 - 50) / 50) = 2 and dropY =
        /// round(-(-100 + 50) / 50) = 1. Returns NO when the level has no moves left.
        /// </summary>
        public Droppable CanDrop(GardenPiece item, bool addVermin)
        {
            if (!garden.model.level.HasMoves || tiles == null) return Droppable.NO;

            Vector2 localPos = item.dragPositionPersp;
            int rangeX = item.tiles.GetLength(0);
            int rangeY = item.tiles.GetLength(1);

            int dropX = Mathf.RoundToInt((localPos.x - rangeX * tileSizeX * .5f) / tileSizeX);
            int dropY = Mathf.RoundToInt(-(localPos.y + rangeY * tileSizeY * .5f) / tileSizeY);

            Droppable droppable = CanDrop(dropX, dropY, item, addVermin);
            return droppable;
        }

        /// <summary>
        /// Negative origins are rejected, and null cells in the piece are ignored so that shaped
        /// pieces work. Each occupied cell must land inside the grid on a tile that is not a hole,
        /// is not in transition, and whose state has a transition for that cell's addition. The
        /// first failure gives NO.
        /// </summary>
        private Droppable CanDrop(int x, int y, GardenPiece item, bool addVermin)
        {
            alertTiles.Clear();

            Droppable droppable = Droppable.YES;

            if (x < 0 || y < 0 || item == null)
            {
                droppable = Droppable.NO;
            }
            else
            {
                int rangeX = item.tiles.GetLength(0);
                int rangeY = item.tiles.GetLength(1);

                for (int _y = 0; _y < rangeY; _y++)
                {
                    bool breaked = false;

                    for (int _x = 0; _x < rangeX; _x++)
                    {
                        if (item.tiles[_x, _y] == null) continue;


                        if (x + _x >= tiles.GetLength(0) || y + _y >= tiles.GetLength(1) || tiles[x + _x, y + _y] == null || tiles[x + _x, y + _y].InTransition ||
                            tiles[x + _x, y + _y].state.GetTransition(garden, item.tiles[_x, _y].addition, tiles[x + _x, y + _y]) == null)
                        {
                            breaked = true;
                            droppable = Droppable.NO;
                            break;
                        }
                    }

                    if (breaked) break;
                }
            }

            if (droppable == Droppable.YES && alertTiles.Count > 0) droppable = Droppable.YES_WITH_VERMIN;

            return droppable;
        }

        /// <summary>
        /// Needs a built grid, because tiles is not null-checked.
        /// </summary>
        public bool HasState(string stateId)
        {
            foreach (GardenTile tile in tiles)
            {
                if (tile == null) continue;

                if (tile.state.id == stateId) return true;
            }

            return false;
        }

        public void ProcessCombos()
        {
        }


        /// <summary>
        /// Revalidates the drop, recomputes the same origin as CanDrop, and applies each cell's
        /// transition. makeSplash is set when a target state id starts with 'H'.
        /// </summary>
        public void Drop(GardenPiece item)
        {
            if (CanDrop(item, false) == Droppable.NO) return;

            comboTiles.Clear();

            Vector2 localPos = item.dragPositionPersp;
            int rangeX = item.tiles.GetLength(0);
            int rangeY = item.tiles.GetLength(1);
            int dropX = Mathf.RoundToInt((localPos.x - rangeX * tileSizeX * .5f) / tileSizeX);
            int dropY = Mathf.RoundToInt(-(localPos.y + rangeY * tileSizeY * .5f) / tileSizeY);

            bool makeSplash = false;
            for (int y = 0; y < rangeY; y++)
            {
                for (int x = 0; x < rangeX; x++)
                {
                    if (item.tiles[x, y] == null) continue;

                    GardenAddition addition = item.tiles[x, y].addition;
                    GardenTile tile = tiles[dropX + x, dropY + y];

                    GardenStateTransition rule = tile.state.GetTransition(garden, addition, tile);
                    if (rule == null) continue;

                    makeSplash |= tile.state.id[0] == 'H';
                    if (tile.state.id == "C" && addition.type != GardenAdditionType.SUN)
                    {
                        // Placing a non-sun addition on state "C" lowers its repeats first: 3
                        // becomes 1, and 0 becomes -1.
                        tile.stateRepeats = Mathf.Max(0, tile.stateRepeats - 1) - 1;
                    }

                    tile.TransitionToState(rule);

                    if (rule.spawnSpecial)
                    {
                        comboTiles.Add(tile);
                        Debug.Log("SPAWN SPECIAL");
                    }
                }
            }

            comboAddition.Clear();
            // With two or more spawning tiles, and the rainbow unlocked below the current level,
            // the level records one special and a single tile from the set, whichever HashSet
            // enumeration yields first, gets the special auto-transition.
            if (comboTiles.Count >= 2)
            {
                GardenAddition rainbow;
                if ((rainbow = garden.GetAddition(GardenAdditionType.SPECIAL_RAINBOW)).unlockLevel < garden.model.level.level)
                {
                    comboAddition.Add(rainbow);
                }

                if (comboAddition.Count > 0)
                {
                    Utilities.Shuffle(comboAddition);
                    foreach (GardenTile tile in comboTiles)
                    {
                        garden.model.level.AddSpecial(comboAddition[0]);
                        tile.SetCustomAutoTransition(garden.GetSpecialTransition(comboAddition[0].type));

                        break;
                    }

                    // clear
                    comboAddition.Clear();
                }
            }

            // After the transitions the move is counted, the sound is played, the piece is removed
            // from its storage and destroyed, listeners are notified and the end is checked.
            garden.model.AddMove();

            AudioController.Play(makeSplash ? "winter_splash" : "winter_drop");

            item.storage.ClearTile();
            item.Destroy();
            OnTileDrop.Invoke();
            CheckEndGame();
        }

        /// <summary>
        /// Called after drops, specials and score updates; any result other than NO_END is passed
        /// to garden.EndGame.
        /// </summary>
        public void CheckEndGame()
        {
            EndGameType end = IsEndGame();
            if (end != EndGameType.NO_END)
            {
                garden.EndGame(end);
            }
        }

        /// <summary>
        /// Applies the garden's special transition directly, without any drop check.
        /// </summary>
        public void AddSpecialTile(GardenAdditionType additionType, GardenTile tile)
        {
            tile.TransitionToState(garden.GetSpecialTransition(additionType));
        }
        #endregion


        /// <summary>
        /// Samples random cells until it hits one that is not a hole, so the grid must exist and
        /// hold at least one tile.
        /// </summary>
        public GardenTile GetRandomTile()
        {
            GardenTile tile = null;

            do
            {
                tile = tiles[UnityEngine.Random.Range(0, tiles.GetLength(0)), UnityEngine.Random.Range(0, tiles.GetLength(1))];
            }
            while (tile == null);

            return tile;
        }


        /// <summary>
        /// Stops effects, tears down the border, unsubscribes from level updates and destroys the
        /// tiles. garden is nulled afterwards, so Init must run again before reuse.
        /// </summary>
        public void Destroy()
        {
            if (effectRays != null)
            {
                effectRays.Destroy();
                effectRays = null;
            }

            border.Destroy();

            if (effectRain != null)
            {
                effectRain.Clear();
                effectRain.Stop();
            }
            comboTiles.Clear();
            garden.model.OnLevelUpdate.RemoveListener(OnLevelUpdate);

            if (tiles != null)
            {
                for (int x = 0; x < tiles.GetLength(0); x++)
                {
                    for (int y = 0; y < tiles.GetLength(1); y++)
                    {
                        if (tiles[x, y] == null)
                            continue;
                        tiles[x, y].Destroy();
                    }
                }
            }

            tiles = null;
            garden = null;
        }
    }

}
