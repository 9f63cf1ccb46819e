/*
 * Plays a reveal effect on one UI Image. OnShowStart activates the chunk, assigns the effect
 * material and restarts a clock. Update then runs a hue phase and a glow phase, pushing two shader
 * floats each frame through SetMaterial. At the glow peak it swaps to the final sprite and plays a
 * sound. Once animating clears, SetMaterial removes the material. Switch jumps straight to the
 * finished look, and ResetChunk restores the covered sprite and material.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CastleChunk: MonoBehaviour
{
    Image Image;
    [SerializeField]
    Sprite AfterReplace, BeforeReplace;

    float hueControl = 0;
    float diffuseControl = 1;

    Material castleMaterial;

    float amplitude = 5f;

    AudioSource audioSource;

    bool isReplaced = false;
    float durationH, durationI;
    float cycles;

    float time;

    bool animating = false;

    void Awake()
    {
        Image = GetComponent<Image>();
    }

    /// <summary>
    /// Must run before Update can animate, because the durations and audioSource are set only here.
    /// The stage argument is not read.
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

        gameObject.SetActive(true);
        time = 0f;

        animating = true;

        isReplaced = false;

    }

 /// <summary>
 /// Shows the finished chunk at once with no effect material, so no animation or sound runs.
 /// </summary>
 public void Switch()
    {
        if (Image == null)
            Image = GetComponent<Image>();

        if (Image.sprite != AfterReplace)
            Image.sprite = AfterReplace;
        
        if (Image.material != null)
            Image.material = null;
    }

 public void ResetChunk()
    {
        if (Image == null)
            Image = GetComponent<Image>();

        if (Image.sprite != BeforeReplace)
            Image.sprite = BeforeReplace;

        if (Image.material != castleMaterial)
        {
            Image.material = castleMaterial;
            Image.material.SetFloat("_DiffusePower", 1.0f);
            Image.material.SetFloat("_HueControl", 0.0f);
            diffuseControl = 1f;
        }

        if (animating)
            animating = false;
    }

    void Update()
    {
        if(animating)
        {
            if (time > durationH + durationI)
            {
                animating = false;
                hueControl = 0;
                diffuseControl = 1;
            }
            else if(time < durationH)
            {
                // Hue grows linearly to cycles over durationH; durationH 1 and cycles 2 give 0.5
                // at time 0.25 and 2 at the end.
                hueControl = time / (durationH / cycles);
            }
            else if(time > durationH && time < durationH + durationI)
            {
                float a = durationI / 2;
                float b = amplitude;
                float x = time - durationH;

                hueControl = 0;
                // This parabola runs over a glow phase of length 2a: it is 1 at x = 0, (1 +
                // amplitude) / 2 at x = a, and back to 1 at x = 2a, so amplitude 5 peaks at 3.
                diffuseControl = (1 - b) / (2 * a * a) * x * x + (b - 1) / a * x + 1;

                // Just past the glow peak, the sprite is swapped and the sound plays once;
                // isReplaced blocks repeats until the next OnShowStart.
                if (x>a && !isReplaced)
                {
                    isReplaced = true;
                    Image.sprite = AfterReplace;
                    audioSource.Play();
                }
            }

            SetMaterial();
            time += Time.deltaTime;
        }               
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
