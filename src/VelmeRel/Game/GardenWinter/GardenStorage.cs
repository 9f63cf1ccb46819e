using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden storage.
    /// </summary>
    public class GardenStorage : BaseBehaviour
    {
        /// <summary>
        /// The garden.
        /// </summary>
        private GameGarden garden;
        /// <summary>
        /// The item.
        /// </summary>
        [HideInInspector]
        public GardenPiece item;
        /// <summary>
        /// The main flag.
        /// </summary>
        [SerializeField]
        public bool isMain;
        /// <summary>
        /// The background.
        /// </summary>
        [SerializeField]
        private Image background;
        /// <summary>
        /// The back disabled.
        /// </summary>
        [SerializeField]
        private Sprite backDisabled;
        /// <summary>
        /// The text disabled.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI textDisabled;

        /// <summary>
        /// The size of the icon.
        /// </summary>
        [SerializeField]
        public Vector2 iconSize = new Vector2(20, 20);
        /// <summary>
        /// Passed to SetSize with iconSize for every piece this storage holds.
        /// </summary>
        [SerializeField]
        public bool iconSmall = true;

        /// <summary>
        /// The activated.
        /// </summary>
        private bool activated = true;

        /// <summary>
        /// Init the specified garden.
        /// </summary>
        /// <param name="garden">Garden.</param>
        public void Init(GameGarden garden)
        {
            this.garden = garden;
            // Both listeners are removed again in Destroy. Calling Init twice without Destroy
            // registers them twice.
            this.garden.model.OnLevelUpdate.AddListener(OnLevelUpdate);
            this.garden.model.OnLevelStart.AddListener(OnLevelStart);
        }

        /// <summary>
        /// Raises the level update event.
        /// </summary>
        private void OnLevelUpdate()
        {
            // On the main storage, ClearTile spawns a new random piece and checks for the end of
            // the game.
            DiscardTile();
            if (textDisabled != null)
            {
                // Newlines in the localized text become spaces, and the STORAGE unlock level is
                // passed as the format argument.
                textDisabled.SetText(Localization.Get(570).Replace("\n", " "), (garden.GetUnlockLevel(GardenFeature.STORAGE)));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GardenStorage"/> is activated.
        /// </summary>
        /// <value><c>true</c> if activated; otherwise, <c>false</c>.</value>
        public bool Activated{
            get { return activated; }
            set{
                activated = value;
                // A null overrideSprite makes the Image show its own sprite again.
                background.overrideSprite = activated ? null : backDisabled;
                if (textDisabled != null)
                {
                    textDisabled.gameObject.SetActive(!activated);
                }
            }
        }

        /// <summary>
        /// Raises the level start event.
        /// </summary>
        private void OnLevelStart()
        {
            // Only the main storage is refilled when a level starts.
            if (!isMain)
            {
                return;
            }
            if (item == null)
            {
                // The end of the game is not checked while the first piece of the level is being
                // chosen.
                AddTile(null, false);
            }
            // The piece is rerolled up to 20 times until it fits somewhere on the board. After 20
            // failures, the last piece stays even if it cannot be placed.
            for(int i = 0; i < 20; i++)
            {
                if (garden.board.CanDropAnywhere(item))
                {
                    return;
                }
                Debug.Log("Cannot Place tile, discarding");
                if (item != null)
                {
                    item.Destroy();
                    item = null;
                }
                AddTile(null, false);
            }
        }

        /// <summary>
        /// Determines whether this instance can drop the specified item.
        /// </summary>
        /// <returns><c>true</c> if this instance can drop the specified item; otherwise, <c>false</c>.</returns>
        /// <param name="item">Item.</param>
        public bool CanDrop(GardenPiece item)
        {
            // A drop is accepted only by an active, empty storage that is not the main one, and
            // only inside its rect.
            if (!Activated)
            {
                return false;
            }
            if (isMain)
            {
                return false;
            }
            if (this.item != null)
            {
                return false;
            }
            // The piece's world position is turned into a screen point with cameraFront, then
            // tested against this rect with the same camera.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, RectTransformUtility.WorldToScreenPoint(garden.cameraFront, item.transform.position), garden.cameraFront);
        }

        /// <summary>
        /// Drop the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void Drop(GardenPiece item)
        {
            if (!CanDrop(item))
            {
                return;
            }
            // The source releases the piece first. If the source is the main storage, ClearTile
            // spawns a replacement there before this storage takes the piece.
            item.storage.ClearTile();
            item.storage = null;
            AddTile(item, true);
        }

        /// <summary>
        /// Discards the tile.
        /// </summary>
        public void DiscardTile()
        {
            if (item != null)
            {
                item.Destroy();
            }
            ClearTile();
        }

        /// <summary>
        /// Clears the tile.
        /// </summary>
        public void ClearTile()
        {
            // The piece is not destroyed here; the caller still owns it. The main storage is
            // refilled right away.
            item = null;
            if (isMain)
            {
                AddTile(null, true);
            }
        }

        /// <summary>
        /// Replaces any held piece with one decoded from the given additions. A null or empty array
        /// leaves the current piece untouched, and no end-of-game check is made.
        /// </summary>
        public void AddTileEncoded(int[] additions)
        {
            if (additions == null || additions.Length == 0)
            {
                return;
            }
            if (item != null)
            {
                item.Destroy();
                item = null;
            }
            item = Pooler.Spawn<GardenPiece>("GardenPiece", transform).Init(garden, GardenPieceBuildType.CUSTOM);
            item.Decode(additions);
            item.storage = this;
            item.SetSize(iconSize, true, iconSmall);
        }

        /// <summary>
        /// Adds the tile.
        /// </summary>
        /// <param name="piece">Piece.</param>
        /// <param name="checkEndGame">Whether to check for the end of the game.</param>
        public void AddTile(GardenPiece piece, bool checkEndGame)
        {
            // An existing piece is never replaced, so callers must clear the slot first.
            if (item != null)
            {
                return;
            }
            if (garden == null)
            {
                return;
            }
            if (piece != null)
            {
                item = piece;
                item.storage = this;
                // The piece is reparented and its local position and scale are reset, so it sits
                // centred at full scale.
                item.transform.SetParent(rectTransform);
                item.rectTransform.localPosition = Vector2.zero;
                item.rectTransform.localScale = Vector3.one;
                item.SetSize(iconSize, true, iconSmall);
            }
            else
            {
                item = Pooler.Spawn<GardenPiece>("GardenPiece", transform).Init(garden, GardenPieceBuildType.RANDOM);
                item.storage = this;
                item.SetSize(iconSize, true, iconSmall);
            }

            if (checkEndGame)
            {
                garden.board.CheckEndGame();
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public void Destroy()
        {
            // The guard covers a Destroy call before Init or after the model is gone.
            if (garden != null && garden.model != null)
            {
                garden.model.OnLevelUpdate.RemoveListener(OnLevelUpdate);
                garden.model.OnLevelStart.RemoveListener(OnLevelStart);
            }
            garden = null;
            if (item != null)
            {
                item.Destroy();
                item = null;
            }
        }

    }
}
