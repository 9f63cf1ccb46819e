/*
 * A dial view that plays vertical-specific open and close sounds and otherwise keeps the base dial
 * behaviour.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using System.Collections;

namespace DriftwoodIsland
{
    public class VerticalDialView<T, U> : BasicDialView<T, U>
        where T : Location
        where U : BasicLocationView<T>
    {
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected UnityEngine.UI.CanvasScaler canvasScaler;
        [SerializeField] protected Canvas handleCanvas;

        override protected IEnumerator CloseDialStart()
        {
            // These overrides are not iterators, so the sound plays as soon as the method is
            // called, before the base coroutine is iterated.
            AudioController.Play("dial_close_vertical");
            return base.CloseDialStart();
        }

        override protected IEnumerator OpenDialStart()
        {
            AudioController.Play("dial_open_vertical");
            return base.OpenDialStart();
        }

        /// <summary>
        /// Only forwards to the base selection.
        /// </summary>
        override public void Select(T model)
        {
            base.Select(model);
        }
    }
}
