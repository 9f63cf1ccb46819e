/*
 * Renders a UI element into a RenderTexture and hands it to a pooled effect object, a GenieEffect
 * or a BurnItemView, which then animates the captured image. Snapshot moves the target under the
 * staging canvas for the capture. It aligns the camera holder and the effect's rect with the
 * target and renders the snapshot camera once into the effect's texture. It then puts the target
 * back under its old parent. Effects spawn under the static instance set in Awake, so GenieEffect
 * and Burn need Awake to have run.
 */
using UnityEngine;
using UnityEngine.UI;

using PathologicalGames;

namespace DriftwoodIsland {
    public class EffectsView : MonoBehaviour {
        [SerializeField]
        public Camera guiCamera;

        [SerializeField]
        public Camera snapshotShotCamera;

        [SerializeField]
        protected RectTransform cameraHolder;

        [SerializeField]
        protected Canvas stagingCanvas;

        private static EffectsView instance;
        
        private void Awake() {
            instance = this;
        }
        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////
        public static GenieEffect GenieEffect(Canvas canvas, RectTransform target) {

            // Spawned under this view so the effect sits in its space; the capture uses bilinear
            // filtering, where Burn uses point filtering.
            GenieEffect genieEffect = PoolManager.Pools["views"].Spawn("GenieEffect", instance.transform).GetComponent<GenieEffect>();
            instance.Snapshot(canvas, target, genieEffect, FilterMode.Bilinear);
            return genieEffect;
        }

        public static BurnItemView Burn(Canvas canvas, RectTransform target) {

            // A null canvas or target returns null without spawning, so callers must handle a null
            // result.
            if (canvas == null) {
                return null;
            }

            if (target == null) {
                return null;
            }

            BurnItemView burnItemView = PoolManager.Pools["views"].Spawn("BurnItemView", instance.transform).GetComponent<BurnItemView>();
            instance.Snapshot(canvas, target, burnItemView, FilterMode.Point);
            return burnItemView;
        }

        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////
        public void Snapshot(Canvas canvas, RectTransform target, ITempTexture item, FilterMode filterMode = FilterMode.Point) {

            // Kept so the target can be returned to its own parent after the render.
            Transform oldParent = target.parent;

            // Parent to staging area, so it will be there on the snapshot
            target.SetParent(this.stagingCanvas.transform);

            //Push the entire camera holder to target rect place, and make it the same size
            cameraHolder.pivot = item.rectTransform.pivot = target.pivot;
            cameraHolder.anchorMax = item.rectTransform.anchorMax = target.anchorMax;
            cameraHolder.anchorMin = item.rectTransform.anchorMin = target.anchorMin;
            // Camera holder and effect both take the target's rect size, so a 300×120 target gives
            // a 300×120 capture area.
            cameraHolder.sizeDelta = item.rectTransform.sizeDelta = new Vector2(target.rect.width, target.rect.height);
            cameraHolder.position = item.rectTransform.position = target.position;

            //Adjust camera size
            snapshotShotCamera.orthographicSize = item.rectTransform.rect.height / 2F;

            // The texture is reused only when its size matches the rect truncated to whole pixels;
            // a rect 300.7 wide needs a 300-wide texture, otherwise a new ARGB32 texture with a
            // 24-bit depth buffer replaces it.
            var tex = item.Texture;

            if (tex == null || tex.width != (int) item.rectTransform.rect.width || tex.height != (int) item.rectTransform.rect.height) {
                
                if(tex != null){
                    tex.DiscardContents();
                    tex.Release();
                }
                
                tex = new RenderTexture((int) item.rectTransform.rect.width, (int) item.rectTransform.rect.height, 24, RenderTextureFormat.ARGB32) {
                    anisoLevel = 0,
                    autoGenerateMips = false,
                    filterMode = filterMode
                };
                tex.Create();

                // The item's setter releases any older texture before storing this one.
                item.Texture = tex;
            }

            // The previously active render texture is saved and restored after the render, so
            // later rendering does not stay pointed at the snapshot.
            RenderTexture active = RenderTexture.active;
            snapshotShotCamera.targetTexture = tex;
            RenderTexture.active = snapshotShotCamera.targetTexture;

            snapshotShotCamera.Render();

            // Detaching the target texture keeps the snapshot camera from drawing into the
            // effect's texture on later frames.
            snapshotShotCamera.targetTexture = null;
            RenderTexture.active = active;

            target.SetParent(oldParent);

            // Shown only once its texture holds the captured image.
            item.Visibility = true;
        }
    }
}
