/*
 * Empty MonoBehaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class ValuePackOneWeakContent : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
