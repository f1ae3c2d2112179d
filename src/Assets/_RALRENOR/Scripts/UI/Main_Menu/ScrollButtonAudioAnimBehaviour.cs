/*
 * Animator state behaviour that posts one Wwise event on the animator's GameObject when its state
 * is entered, and a second event when the state is exited.
 */
using AK.Wwise;

using UnityEngine;

namespace RALRENOR.UI
{
	public class ScrollButtonAudioAnimBehaviour : StateMachineBehaviour
	{
		public AK.Wwise.Event PostOnEnter;
		public AK.Wwise.Event PostOnExit;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			PostOnEnter.Post(animator.gameObject);
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			PostOnExit.Post(animator.gameObject);
		}
	}
}
