/*
 * Defines a UnityEvent that carries a single bool argument to listeners.
 */
using UnityEngine.Events;

namespace DriftwoodIsland
{

    public class GameChangedEvent : UnityEvent<bool>{ }

}
