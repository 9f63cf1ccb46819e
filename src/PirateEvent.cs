/*
 * UnityEvent with a challenge type and a result flag, used by GrindChallenge.onComplete.
 */
using UnityEngine.Events;

public class PirateEvent : UnityEvent<ChallengeType, bool>
{

}
