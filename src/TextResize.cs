/*
 * Sets the TextMeshPro font size once, at Start, to the serialized size times
 * Game.viewScaleCorrection.
 */
using DriftwoodIsland;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextResize : MonoBehaviour {

    [SerializeField]
    private float fontSize = 8f;

    void Start ()
    {
        var text = GetComponent<TextMeshProUGUI>();

        text.fontSize = fontSize * Game.viewScaleCorrection;
    }
}
