// Stands in for TextMeshPro's shader utilities (TMPro.ShaderUtilities): ids of the shader properties
// that TextMeshPro materials use.
using UnityEngine;

namespace TMPro
{
    public static class ShaderUtilities
    {
        public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
    }
}
