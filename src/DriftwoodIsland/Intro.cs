/*
 * Plays the intro animation with a target frame rate of 30. Skipping destroys the intro and
 * resumes loading.
 */
using DriftwoodIsland;
using UnityEngine;

namespace DriftwoodIsland
{
	public class Intro : MonoBehaviour
	{
		[SerializeField] 
		protected Animator animatorAnimation;
		

		// Use this for initialization
		void Awake ()
		{
			Application.targetFrameRate = 30;
            
			if (animatorAnimation != null)
			{
				animatorAnimation.SetTrigger("Play");
			}
		}
		
		public void SkipAnimation()
		{
			if (animatorAnimation != null)
			{
				animatorAnimation.StopPlayback();
			}
			Destroy(gameObject);
			
			var loader = FindObjectOfType<Loader>();
            
            // The coroutine runs on the loader because this object is being destroyed, which would
            // stop any coroutine it owns.
            if(loader!=null)
                loader.StartCoroutine(loader.ContinueLoading());
		}
	}
}
