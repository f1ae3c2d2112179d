/*
 * Forwards animator state entries and exits to the PaperScroll above the animator, so the scroll's
 * open and close steps follow the animation. Each instance sends its single configured AnimEvent,
 * and it sends it twice if both OnEnter and OnExit are set.
 */
using UnityEngine;

namespace RALRENOR.UI
{
	public class PaperScrollAnimBehaviour : StateMachineBehaviour
	{
		public enum AnimEvent { ScrollClosed, ScrollOpened, ScrollStartedOpening }

		public AnimEvent Event = AnimEvent.ScrollClosed;
		public bool OnEnter = false;
		public bool OnExit = false;
		
		PaperScroll m_paperScroll = null;
		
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
			// The scroll is cached after the first successful lookup. If none is found, the lookup
			// repeats on every event and nothing is sent.
			if (m_paperScroll == null)
			{
				var ps = animator.gameObject.GetComponentInParent<PaperScroll>(); //get paper scroll in parent because the opened/closed anim can be on a child
				m_paperScroll = ps;
			}
			if (m_paperScroll != null)
			{
				m_paperScroll.OnAnimEvent(Event);
			}
		}
	}
}
