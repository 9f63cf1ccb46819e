/*
 * Drives a garden's grow animation from the Garden property: a non-null value sets the animator's
 * Grow bool to true, and null sets it to false. A coroutine sets the bool after waiting for the
 * animator to initialise, and it is started only while the object is active. OnEnable reapplies
 * the stored flag, so a change made while inactive still takes effect. Unlike the enemy view, no
 * sprite is assigned here.
 */
using System.Collections;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland.Data;
using UnityEngine.Events;

namespace DriftwoodIsland
{
    public class GardenAnimation : UIBehaviour
    {
        [SerializeField]
	    private UnityEngine.UI.Image image;
        [SerializeField]
	    private Animator animator;
	
	    private int hash = Animator.StringToHash("Grow");

	    private Garden garden;
	    private bool grow;

		private IEnumerator _animatingShow;
		private IEnumerator _animatingHide;
		public Sprite sprite;

		public Garden Garden
	    {
		    set
		    {
			    garden = value;

			    if (garden != null)
			    {
				    grow = true;
				    Show();
			    }
			    else
			    {
				    grow = false;
				    Hide();
			    }
		    }
	    }

	    protected override void OnEnable()
		{
		    if (grow )
		    {   
				Show();
		    }
		    else
		    {
			    Hide();
		    }    
		}

		private void Show()
		{
			if (gameObject.activeSelf && gameObject.activeInHierarchy)
			{
				if (_animatingShow != null)
				{
					StopCoroutine(_animatingShow);
				}

				// Restarting replaces any show coroutine still waiting for the animator.
				StartCoroutine(_animatingShow = ShowCoroutine());
			}
		}

		private IEnumerator ShowCoroutine()
		{
			var animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;

			animator.SetBool(hash, true);
		}

		private void Hide()
		{
			if (gameObject.activeSelf && gameObject.activeInHierarchy)
			{
				if (_animatingHide != null)
				{
					StopCoroutine(_animatingHide);
				}

				StartCoroutine(_animatingHide = HideCoroutine());
			}
		}

		private IEnumerator HideCoroutine()
		{
			var animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;

			animator.SetBool(hash, false);
		}

		/// <summary>
		/// Este método se llama desde la Animación.
		/// </summary>
		void OnGardenEnd()
		{
			// Ends the garden view, then unloads assets that are no longer referenced.
			Destroy(gameObject);
			Resources.UnloadUnusedAssets();
		}
	}
}
