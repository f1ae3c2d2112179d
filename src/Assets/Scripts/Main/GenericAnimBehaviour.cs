/*
 * Animator state behaviour that disables, destroys or returns to a pool the GameObject owning the
 * Animator. The OnEnter and OnExit flags choose whether this happens when the state is entered,
 * when it is exited, or both; with both set the action runs on both transitions.
 */
using UnityEngine;

namespace RALRENOR
{
	public class GenericAnimBehaviour : StateMachineBehaviour
	{
		public enum AnimEvent
		{
			Disable,
			Destroy,
			ReturnToPool,
		}

		public AnimEvent EventType;
		public string PoolName;
		public bool OnEnter;
		public bool OnExit;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (OnEnter)
			{
				_handleEvent(animator);
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (OnExit)
			{
				_handleEvent(animator);
			}
		}

		private void _handleEvent(Animator animator)
		{
			switch (EventType)
			{
				case AnimEvent.Disable:
					_handleDisable(animator);
					break;
				case AnimEvent.Destroy:
					_handleDestroy(animator);
					break;
				case AnimEvent.ReturnToPool:
					_handleReturnToPool(animator);
					break;
			}
		}

		private void _handleDestroy(Animator animator)
		{
			// Destroys the whole GameObject carrying the Animator, not only the component.
			Destroy(animator.gameObject);
		}

		private void _handleDisable(Animator animator)
		{
			animator.gameObject.SetActive(false);
		}

		private void _handleReturnToPool(Animator animator)
		{
			// ObjectPoolManager looks the pool up by PoolName ignoring case. Free then deactivates
			// the object and parents it back under the pool.
			ObjectPoolManager.GetPool(PoolName).Free(animator.gameObject);
		}
	}
}
