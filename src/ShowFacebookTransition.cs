/*
 * Shows a Facebook interstitial ad when the attached animator state exits.
 */
using UnityEngine;

public class ShowFacebookTransition : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Game.Instance.AdController.ShowFacebookInterstitial();
	}
}
