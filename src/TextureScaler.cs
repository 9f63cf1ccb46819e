/*
 * Rescales textures on the GPU. _gpu_scale draws the source into a temporary render texture of the
 * target size. The public methods then read those pixels back into a new texture or into the same
 * one, and release the render texture. The read must follow the draw while that render texture is
 * still active.
 */
using UnityEngine;

public class TextureScaler
{
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(src, width, height, mode);

        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        result.Resize(width, height);
        // ReadPixels copies from RenderTexture.active, the target set in _gpu_scale, so
        // RenderTexture.active is cleared only after this call.
        result.ReadPixels(texR, 0, 0, true);
        RenderTexture rtt = RenderTexture.active;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rtt);
        result.Apply(true);

        return result;
    }

    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(tex, width, height, mode);

        tex.Resize(width, height);

        tex.ReadPixels(texR, 0, 0, true);
        RenderTexture rtt = RenderTexture.active;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rtt);
        tex.Apply(true);
    }

    private static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
    {
        src.filterMode = fmode;
        src.Apply(true);

        RenderTexture rtt = RenderTexture.GetTemporary(width, height, 32);

        Graphics.SetRenderTarget(rtt);

        // Maps 0..1 onto the whole target with y flipped, so the unit rect drawn next covers every
        // pixel.
        GL.LoadPixelMatrix(0, 1, 1, 0);
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }
}
