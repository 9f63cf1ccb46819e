/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class XmasRewardViewItem : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
