/*
 * Holds a reward flag and the game object that made the call.
 */
using UnityEngine;

public class AdInfo
{
    public bool isReward;
    public GameObject caller;
}
