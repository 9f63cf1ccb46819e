/*
 * Forwards pointer-down events on this object to the onDown delegate when one is set. Because
 * onDown is internal, it can only be assigned within this assembly.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class DarkInteractive : MonoBehaviour, IPointerDownHandler
    {
        internal UnityAction<PointerEventData> onDown;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onDown != null)
            {
                onDown(eventData);
            }
        }
    }
}
