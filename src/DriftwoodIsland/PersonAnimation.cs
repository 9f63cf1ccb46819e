/*
 * Plain data record for one person animation. Each instance gets a random opaque colour, with
 * every channel in 0..1.
 */
using UnityEngine;

namespace DriftwoodIsland
{
	public class PersonAnimation
	{
		public PersonView view;
		public RectTransform destination;
		public PersonAnimationType type;
		public Coroutine coroutine;
		public int order;
		public Color color;

		public PersonAnimation()
		{
			color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
		}
	}
}
