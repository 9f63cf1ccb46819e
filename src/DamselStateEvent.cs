/*
 * A Unity event that passes a DamselState to its listeners.
 */
using UnityEngine.Events;

public class DamselStateEvent : UnityEvent<DamselState>
{
}
