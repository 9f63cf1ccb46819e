/*
 * Empty MonoBehaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class ValuePackNineWeakContent : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
