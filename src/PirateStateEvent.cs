/*
 * UnityEvent that passes a PirateState to its listeners.
 */
using UnityEngine.Events;

public class PirateStateEvent : UnityEvent<PirateState>
{

}
