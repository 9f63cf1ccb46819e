using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.Garden {
    /// <summary>
    /// A slot that holds at most one GardenPiece. The main storage never stays empty: clearing it
    /// spawns a new random tile, and it never accepts drops.
    /// </summary>
    public class GardenStorage : Utils.BaseBehaviour
    {
        private GameGarden garden;
        [HideInInspector]
        public GardenPiece item;
        
        [SerializeField]
        public bool isMain;

        [SerializeField]
        private Image background;
        [SerializeField]
        private Sprite backDisabled;

        [SerializeField]
        private TextMeshProUGUI textDisabled;

        [SerializeField]
        public Vector2 iconSize = new Vector2(20, 20);
        [SerializeField]
        public bool iconSmall = true;

        private bool activated = true;

        public void Init(GameGarden garden) {
            this.garden = garden;
            this.garden.model.OnLevelUpdate.AddListener(OnLevelUpdate);
        }
        /// <summary>
        /// On a level change the current piece is destroyed before ClearTile, so the main storage
        /// is refilled with a fresh random tile. The disabled text is refreshed with the storage
        /// unlock level.
        /// </summary>
        private void OnLevelUpdate() {
            if (item != null) {
                item.Destroy();
            }
            ClearTile(); 
            if (textDisabled != null) {
                textDisabled.SetText(Localization.Get(570).Replace("\n", " "), garden.GetUnlockLevel(GardenFeature.STORAGE));
            }
        }

        /// <summary>
        /// Sets the storage as (de)activated & select the correct sprite and text to display.
        /// </summary>
        public bool Activated {
            set {
                activated = value;
                // A null override makes the Image fall back to its own sprite.
                background.overrideSprite = activated ? null : backDisabled;
                if (textDisabled != null) {
                    textDisabled.gameObject.SetActive(!activated);
                }
            }
            get {
                return activated;
            }
        }

        /// <summary>
        /// Add a shovel that will discard the current tile when it is dropped on the board.
        /// </summary>
        public void AddShovel() {
            if(item != null) {
                item.Destroy();
            }
            
            item = Pooler.Spawn<GardenPiece>("GardenPiece", transform).Init(garden, GardenPieceBuildType.SHOVEL);
            item.storage = this;
            item.SetSize(iconSize, true, iconSmall);
        }
        /// <summary>
        /// Is there an item that can be placed in this position when dropping another tile?
        /// </summary>
        public bool CanDrop(GardenPiece item) {
            // A drop is accepted only by an active, non-main, empty slot whose rect contains the
            // piece's position as seen through cameraFront.
            if (!Activated) return false;
            if (isMain) return false;
            if (this.item != null) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, RectTransformUtility.WorldToScreenPoint(garden.cameraFront, item.transform.position), garden.cameraFront);
        }
        /// <summary>
        /// A tile has been dropped on this position (checked with CanDrop). Move the picked up tile into this storage.
        /// </summary>
        public void Drop(GardenPiece item) {
            if(!CanDrop(item)) {
                return;
            }

            // The piece must come from a storage, because item.storage is dereferenced here.
            // Clearing the source first means a piece taken from the main storage gets a
            // replacement there.
            item.storage.ClearTile();
            item.storage = null;
            AddTile(item);
            garden.board.CheckEndGame();
        }
        /// <summary>
        /// Destroy the current tile and clear the storage.
        /// </summary>
        public void DiscardTile() {
            if (item != null) {
                item.Destroy();
            }
            ClearTile();
        }
        /// <summary>
        /// Remove the tile; the main storage gets a new random one.
        /// </summary>
        public void ClearTile() {
            // This does not destroy the piece; the caller keeps it. Use DiscardTile to destroy it.
            item = null;
            if(isMain)
                AddTile(null);
        }
        /// <summary>
        /// Get a tile object from encoded data provided by the serializer.
        /// </summary>
        public void AddTileEncoded(int[] additions) {
            // Null or empty data leaves the current tile untouched.
            if (additions == null || additions.Length == 0) return;
            if (item != null) {
                item.Destroy();
                item = null;
            }
            item = Pooler.Spawn<GardenPiece>("GardenPiece", transform).Init(garden, GardenPieceBuildType.CUSTOM);
            item.Decode(additions);
            item.storage = this;
            item.SetSize(iconSize, true, iconSmall);
        }
        /// <summary>
        /// Add a tile object to the storage. Pass NULL to spawn a new random tile or pass a different GardenPiece as parameter.
        /// </summary>
        public void AddTile(GardenPiece piece) {
            // Does nothing while occupied, or when garden is null (before Init or after Destroy).
            // Callers must clear the slot first.
            if (item != null) return;
            if (garden == null) return;
            
            if (piece != null) {
                item = piece;
                item.storage = this;
                // Reparent, then reset position and scale, so a dragged piece snaps to the slot
                // centre at full scale.
                item.transform.SetParent(rectTransform);
                item.rectTransform.localPosition = Vector2.zero;
                item.rectTransform.localScale = Vector3.one;
                item.SetSize(iconSize, true, iconSmall);
            }
            else {
                item = Pooler.Spawn<GardenPiece>("GardenPiece", transform).Init(garden, GardenPieceBuildType.RANDOM);
                item.storage = this;
                item.SetSize(iconSize, true, iconSmall);
            }
        }
        /// <summary>
        /// Destroy the storage; called by the garden when board exits.
        /// </summary>
        public void Destroy() {
            // Unsubscribe before dropping garden, so later level updates do not reach this
            // storage. After this, AddTile does nothing.
            if(garden != null && garden.model != null)
                garden.model.OnLevelUpdate.RemoveListener(OnLevelUpdate);
            
            garden = null;
            if (item != null) {
                item.Destroy();
                item = null;
            }
        }
    }
}
