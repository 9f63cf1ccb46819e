/*
 * A Graphic whose mesh is cleared on every rebuild, so it draws nothing.
 */
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class EmptyGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
