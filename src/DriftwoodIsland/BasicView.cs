/*
 * Base UI view with empty Init, Refresh and Clear hooks for subclasses. RefreshDelay must be
 * started with StartCoroutine; it waits preDelay seconds, refreshes, then waits postDelay seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class BasicView : UIBehaviour
    {
        public virtual void Init()
        {
        }

        public virtual void Refresh()
        {
        }

	    public virtual IEnumerator RefreshDelay(float preDelay = 0f, float postDelay = 0f)
	    {
		    yield return new WaitForSeconds(preDelay);

		    Refresh();

		    yield return new WaitForSeconds(postDelay);
		}

		public virtual void Clear()
		{
			
		}
	}
}
