/*
 * Lets an Animator state fire a named event on its unit's renderer on entry, on exit, or both. The
 * renderer comes from the parent Unit and is cached on the first entry.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Units;

namespace RALRENOR.Units
{
	public class RALRENORAnimationBehaviour : StateMachineBehaviour
	{
		public string EventName;
		public bool IgnoreSelfExit;
		public bool OnEnter;
		public bool OnExit;

		Units.Renderers.IUnitRenderer m_unitRenderer = null;

		override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			// Exit relies on this cache, so an exit before any entry fires nothing.
			if( m_unitRenderer == null && animator.gameObject.GetComponentInParent<Unit>() != null )
			{
				m_unitRenderer = animator.gameObject.GetComponentInParent<Unit>().Renderer;
			}

			if( OnEnter && m_unitRenderer != null )
			{
				m_unitRenderer.ManuallyTriggerAnimationEvent( EventName );
			}
		}

		override public void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			if( OnExit )
			{
				if( IgnoreSelfExit )
				{
					// This checks layer 0 whatever layerIndex is. When the current state there has
					// the same short name hash, as on a transition back into itself, the exit
					// event is skipped.
					if( animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == stateInfo.shortNameHash )
					{
						return;
					}
				}

				if( m_unitRenderer != null )
				{
					m_unitRenderer.ManuallyTriggerAnimationEvent( EventName );
				}
			}
		}
	}
}
