/*
 * Starts the tutorial through Game when the attached animator state exits.
 */
using UnityEngine;

public class SplashFinish : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        Game.Instance.CallTutorial();
	}
}
