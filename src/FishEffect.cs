/*
 * Plays the AudioSource on the Animator's object each time the animator leaves the state this
 * behaviour is attached to, and does nothing if there is no AudioSource.
 */
using UnityEngine;
using PathologicalGames;

///////////////////////////////////////////////////////////// AUDIO
public class FishEffect : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        var audioSource = animator.GetComponent<AudioSource>();

        if(audioSource!= null){
            audioSource.Play();
        }
    }
}
