using UnityEngine.UI;

/// <summary>
/// A raw image drawn as a grid of small quads instead of one, so that a material can bend it
/// (the genie effect). Here it keeps its texture, material and visibility as any raw image does.
/// </summary>
public class SubdividedRawImage : RawImage
{
}
