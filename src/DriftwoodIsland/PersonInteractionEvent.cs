/*
 * UnityEvent carrying a pointer event and the person view it concerns.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class PersonInteractionEvent : UnityEvent<PointerEventData, PersonView>
    {

    }
}
