/*
 * Resumes game time through the UI when the attached animator state exits.
 */
using UnityEngine;

public class EnableGame : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Game.Instance.UI.ResumeTime();
	}
}
