/*
 * A Unity event that passes one int to its listeners.
 */
using UnityEngine.Events;

public class DamselStageEvent : UnityEvent<int>
{
}
