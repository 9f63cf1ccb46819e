/*
 * Plays a vanishing reveal on a temple piece with DOTween instead of Update. OnShowStart and
 * OnShowStartFirst tween a time value that drives hue and glow shader floats through Animate or
 * AnimateFirst, while a second tween fades the image over the end of the glow. The image is
 * disabled when it finishes. ShowStatic jumps to that end state, ResetChunk restores a plain
 * opaque image, and ResetEndgame fades it back in.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

public class TempleChunk : MonoBehaviour
{
    Image Image;

    float hueControl = 0;
    float diffuseControl = 1;

    Material castleMaterial;

    float amplitude = 5f;
    float alphaFactor = 0.5f;

    AudioSource audioSource;

    float durationH, durationI;
    float cycles;

    bool animating = false;

    /// <summary>
    /// True after a reveal finishes or ShowStatic runs; ResetChunk and ResetEndgame enable the
    /// image again.
    /// </summary>
    public bool isDisabled { get { return !Image.enabled; } }

    void Awake()
    {
        Image = GetComponent<Image>();
    }

    /// <summary>
    /// The glow rises linearly through Animate; on completion the image is disabled and the shader
    /// values return to rest.
    /// </summary>
    public void OnShowStart(int stage, float durationH, float durationI, float amplitude, float cycles, AudioSource audioSource, Material castleMaterial)
    {
        if (Image == null)
            Image = GetComponent<Image>();

        this.durationH = durationH;
        this.durationI = durationI;
        this.amplitude = amplitude;
        this.cycles = cycles;
        this.audioSource = audioSource;
        this.castleMaterial = castleMaterial;        
                
        Image.material = castleMaterial;

        animating = true;       

        DOVirtual.Float(0.0f, durationH + durationI, durationH + durationI, Animate).OnComplete(() => {
            Image.enabled = false;
                    
            diffuseControl = 1f;
            hueControl = 0;
        });

        // The fade covers the last alphaFactor share of the glow: with durationH 1, durationI 0.5
        // and alphaFactor 0.5, it starts at 1.25 s and reaches 0 at 1.5 s, when the image is
        // disabled.
        DOVirtual.Float(1.0f, 0.0f, durationI * alphaFactor, FadeOut).SetDelay(durationH + durationI * (1-alphaFactor));        
    }

    /// <summary>
    /// Uses the same timing as OnShowStart but with AnimateFirst's rise-and-fall glow, and
    /// completion only disables the image.
    /// </summary>
    public void OnShowStartFirst(int stage, float durationH, float durationI, float amplitude, float cycles, AudioSource audioSource, Material castleMaterial)
    {
        if (Image == null)
            Image = GetComponent<Image>();

        this.durationH = durationH;
        this.durationI = durationI;
        this.amplitude = amplitude;
        this.cycles = cycles;
        this.audioSource = audioSource;
        this.castleMaterial = castleMaterial;

        Image.material = castleMaterial;

        animating = true;

        DOVirtual.Float(0.0f, durationH + durationI, durationH + durationI, AnimateFirst).OnComplete(() => {
            Image.enabled = false;
        });

        DOVirtual.Float(1.0f, 0.0f, durationI * alphaFactor, FadeOut).SetDelay(durationH + durationI * (1 - alphaFactor));
    }

    /// <summary>
    /// Shows the vanished state at once, with no effect material and a disabled image.
    /// </summary>
    public void ShowStatic()
    {
        if (Image == null)
            Image = GetComponent<Image>();

        if (Image.material != null)
            Image.material = null;

        Image.enabled = false;
    }

    public void ResetChunk()
    {
        if (Image == null)
            Image = GetComponent<Image>();

        Image.color = Color.white;
        Image.enabled = true;

        if (castleMaterial != null && Image.material == castleMaterial)
            Image.material = null;

        hueControl = 0;
        diffuseControl = 1;

        alphaFactor = 0.5f;

        if (animating)
            animating = false;
    }

    public void ResetEndgame(bool force)
    {
        if (Image == null)
            Image = GetComponent<Image>();

        Image.material = null;

        Color col = Color.white;
        col.a = 0f;
        Image.color = col;
        Image.enabled = true;

        animating = true;

        // Without force, the image fades from transparent to opaque over 1.5 s, and ResetChunk
        // then clears animating and the shader values; with force it stays transparent.
        if (!force) Image.DOColor(Color.white, 1.5f).OnComplete(ResetChunk);
    }

    void FadeOut(float value)
    {
        Color col = Color.white;
        col.a = value;
        Image.color = col;
    }
    void Animate(float value)
    {
        if (value < durationH)
        {
            hueControl = value / (durationH / cycles);
        }
        else if (value > durationH && value < durationH + durationI)
        {
            float a = durationI;
            float b = amplitude;
            float x = value - durationH;

            hueControl = 0;
            // A linear ramp from 1 at the start of the glow to amplitude at its end; amplitude 5
            // gives 3 halfway.
            diffuseControl = (b - 1) / (durationI) * x + 1;
        }

        SetMaterial();
    }
    void AnimateFirst(float value)
    {
        if (value > durationH + durationI)
        {
            animating = false;
            hueControl = 0;
            diffuseControl = 1;

            Image.material = null;
        }
        else if (value < durationH)
        {
            hueControl = value / (durationH / cycles);
        }
        else if (value > durationH && value < durationH + durationI)
        {
            float a = durationI / 2;
            float b = amplitude;
            float x = value - durationH;

            hueControl = 0;
            // A parabola that is 1 at both ends of the glow and (1 + amplitude) / 2 in the middle,
            // so amplitude 5 peaks at 3.
            diffuseControl = (1 - b) / (2 * a * a) * x * x + (b - 1) / a * x + 1;
        }

        SetMaterial();
    }


    void SetMaterial()
    {
        if (Image == null)
            Image = GetComponent<Image>();

        if (Image.material != null)
        {
            Image.material.SetFloat("_DiffusePower", diffuseControl);
            Image.material.SetFloat("_HueControl", hueControl);
        }            

        if (!animating)
            Image.material = null;
    }
}
