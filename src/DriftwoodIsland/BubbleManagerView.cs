/*
 * Spawns speech bubbles from the "views" pool under this view and tracks those still open. A
 * bubble reports back through OnBubbleRemove when its closing tween ends.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class BubbleManagerView : BasicView
    {
	    public List<SpeechBubble> bubbles = new List<SpeechBubble>();

        public void AddBubble(string text, Transform target)
        {
	        SpeechBubble bubble = PoolManager.Pools["views"].Spawn("SpeechBubble", transform).GetComponent<SpeechBubble>();

	        bubble.manager = this;
	        bubble.Text = text;
	        bubble.Target = target.transform as RectTransform;

	        bubbles.Add(bubble);
	        bubble.Open(0.3f);
        }

        public void OnBubbleRemove(SpeechBubble bubble)
        {
	        if (bubbles.Contains(bubble))
	        {
	        	bubbles.Remove(bubble);
	        }
        }

        public void RemoveAllBubbles()
        {
	        for (int i = 0; i < bubbles.Count; i++)
	        {
		        // Remove clears the bubble's manager before despawning it. OnBubbleRemove is
		        // therefore not called, and the list does not change while this loop walks it.
		        bubbles[i].Remove();
	        }

	        bubbles.Clear();
        }
    }
}
