/*
 * On the first entry into its state, jumps the animator to a random normalized time in that state
 * on layer 0; later entries play normally.
 */
using UnityEngine;
using PathologicalGames;

public class RandomPlay : StateMachineBehaviour
{
    private bool trigger =false;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(!trigger){
        // A range over length divided by length gives 0 to 1; for example, 0.6 of a 2 s clip
        // starts at 1.2 s.
        float random = UnityEngine.Random.Range( 0f, stateInfo.length ) / stateInfo.length;
        animator.Play (stateInfo.fullPathHash, 0, random);
        trigger = true;
        }

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }
}
