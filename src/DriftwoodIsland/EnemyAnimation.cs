/*
 * Drives an enemy portrait's fight animation. Assigning an Enemy shows its icon and sets the
 * animator's Fight bool, while assigning null clears the bool. Show and Hide start their
 * coroutines only on an active object, and OnEnable replays the stored state, so a value set while
 * inactive takes effect once the object is enabled. Each coroutine waits until the animator is
 * initialised before setting the bool.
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
    public class EnemyAnimation : UIBehaviour
    {
        [SerializeField]
	    private UnityEngine.UI.Image image;
        [SerializeField]
	    private Animator animator;
	
	    private int fightHash = Animator.StringToHash("Fight");

	    private Enemy enemy;
	    private bool fight;

		private IEnumerator _animatingShow;
		private IEnumerator _animatingHide;

		public Enemy Enemy
	    {
		    set
		    {
			    enemy = value;

			    // fight is true only while a non-null enemy is held, so a Show run from OnEnable
			    // always has an enemy to read the icon from.
			    if (enemy != null)
			    {
				    fight = true;
				    Show();
			    }
			    else
			    {
				    fight = false;
				    Hide();
			    }
		    }
	    }

	    protected override void OnEnable()
		{
		    if (fight )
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
			image.sprite = Collection.GetIcon<string>(enemy.person.IconInfo.IconId, Collection.IconType.Id);

			if (gameObject.activeSelf && gameObject.activeInHierarchy)
			{
				if (_animatingShow != null)
				{
					// Restarting replaces any show coroutine still waiting for the animator.
					StopCoroutine(_animatingShow);
				}

				StartCoroutine(_animatingShow = ShowCoroutine());
			}
		}

		private IEnumerator ShowCoroutine()
		{
			var animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;

			animator.SetBool(fightHash, true);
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

			animator.SetBool(fightHash, false);
		}

		/// <summary>
		/// Este método se llama desde la Animación.
		/// </summary>
		void OnFightEnd()
		{
			// Destroys the portrait, then asks Unity to unload assets that are no longer
			// referenced.
			Destroy(gameObject);
			Resources.UnloadUnusedAssets();
		}
	}
}
