/*
 * Plays a shader-driven animation of a captured UI snapshot toward a screen point. Awake copies
 * sourceMaterial so each instance keeps its own _Target and _Progress. Animate tweens _Progress
 * from 0 to 1 over 0.3 s, then Destroy releases the texture and despawns to the "views" pool.
 * EffectsView fills Texture before Animate is called.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class GenieEffect : MonoBehaviour, DriftwoodIsland.ITempTexture {
    [SerializeField]
    private SubdividedRawImage graphic;

    [SerializeField]
    private Material sourceMaterial;

    private Material mat;

    [HideInInspector]
    private RectTransform _rectTransform;

    private void Awake() {
        this._rectTransform = this.GetComponent<RectTransform>();

        // A per-instance copy, so effects running together do not overwrite each other's
        // parameters.
        this.mat = new Material(this.sourceMaterial);
        this.graphic.material = this.mat;
    }

    //////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////
    public void Animate(Vector2 TARGET_SCREEN) {
        // Only x and y of the target are used; z and w are set to zero.
        this.mat.SetVector("_Target", new Vector4(TARGET_SCREEN.x, TARGET_SCREEN.y, 0F, 0F));
        var duration = 0.3F;
        this.mat.SetFloat("_Progress", 0F);
        // On completion the effect despawns itself, so callers need not call Destroy.
        this.mat.DOFloat(1, "_Progress", duration).SetEase(Ease.InSine).OnComplete(() => this.Destroy());
    }

    //////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////
    public RenderTexture Texture {
        get {
            return this.graphic.texture as RenderTexture;
        }

        set {
            this.Clear();
            this.graphic.texture = value;
        }
    }

    public RectTransform rectTransform {
        get {
            return this._rectTransform;
        }
    }

    public bool Visibility {
        get {
            return this.graphic.enabled;
        }

        set {
            this.graphic.enabled = value;
        }
    }

    private void Clear() {
        if (this.graphic.texture != null) {
            var tex = this.graphic.texture as RenderTexture;
            tex.DiscardContents();
            tex.Release();
            this.graphic.texture = null;
        }
    }

    public void Destroy() {
        // Killing the material tween without completing it keeps its OnComplete from running
        // Destroy again later.
        this.mat.DOKill();
        this.Clear();

        // Despawns only when a pool registry exists.
        if (PathologicalGames.PoolManager.Pools != null) {
            PathologicalGames.PoolManager.Pools["views"].Despawn(this.transform);
        }
    }
}
