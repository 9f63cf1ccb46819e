/*
 * Animator state behaviour that, when its state is exited, sends COMMAND as a message to the
 * animator's object and its parents.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class OnEndState : StateMachineBehaviour {

	public string COMMAND;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SendMessageUpwards(COMMAND);
	}


}
