/*
 * Forwards animator state entries and exits as its configured AnimEvent to the ReadyButton above
 * the animator. After each forward it resets the animator object's localScale to one.
 */
using UnityEngine;

namespace RALRENOR.UI
{
	public class ReadyButtonAnimBehaviour : StateMachineBehaviour
	{
		public enum AnimEvent { ReadyPressed, UnreadyPressed, ReadyScaleOut }

		public AnimEvent Event = AnimEvent.ReadyPressed;
		public bool OnEnter = false;
		public bool OnExit = false;

		ReadyButton m_readyButton = null;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (OnEnter)
			{
				_sendEvent(animator);
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (OnExit)
			{
				_sendEvent(animator);
			}
		}

		void _sendEvent(Animator animator)
		{
			// A missing ReadyButton is looked up again on every event, and the scale reset happens
			// only when one is found.
			if (m_readyButton == null)
			{
				var ps = animator.gameObject.GetComponentInParent<ReadyButton>(); //get ReadyButton in parent because the opened/closed anim can be on a child
				m_readyButton = ps;
			}
			if (m_readyButton)
			{
				m_readyButton.OnAnimEvent(Event);
				animator.gameObject.transform.localScale = Vector3.one;
			}
		}
	}
}
