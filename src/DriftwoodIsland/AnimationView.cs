/*
 * Cycles an Image through the sprites loaded from the Resources path in id, one step every 1/fps
 * seconds. Awake loads the sprites once, OnEnable picks a start index and starts the loop, and
 * OnDisable stops it. Each re-enable therefore picks a fresh start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    [Serializable]
    public class AnimationView : MonoBehaviour
    {
	    public Image image;

        public string id = "anim";
	    public float fps = 1f;
	    public bool startAtRandom = true;

        private Sprite[] sprites;
        private int current;

        private void Awake()
        {
            sprites = Resources.LoadAll<Sprite>(id);
        }

        private void OnEnable()
        {
            // Integer Random.Range excludes its upper bound, so a random start lies in
            // 0..Length-2. The non-random start is the last index, which the first step wraps to
            // 0.
            current = startAtRandom ? UnityEngine.Random.Range(0, sprites.Length - 1) : sprites.Length - 1;
            StartCoroutine(Animation(fps));
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        IEnumerator Animation(float fps)
        {
	        WaitForSeconds wait = new WaitForSeconds(1f / fps);
	        
            while (true)
            {
                // Advances one frame and wraps: with 4 sprites and current 3, (4 + 1 + 3) % 4 = 0.
                current = (sprites.Length == 0) ? 0 : (sprites.Length + 1  + current) % sprites.Length;
                image.sprite = sprites[current];
                image.SetNativeSize();
                image.rectTransform.anchoredPosition = Vector2.zero;
                yield return wait;
            }
        }
    }
}
