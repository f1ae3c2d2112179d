/*
 * Lets an animation call TriggerEvent to invoke the inherited trigger delegate with this object,
 * firing any Wwise components registered on it.
 */
using UnityEngine;

public class TriggerAnimator : AkTriggerBase
{
	private Animator m_animator;

	void Start () {
		// Get the animator component
		m_animator = GetComponent<Animator> ();

		if (m_animator == null)
			UnityEngine.Debug.LogError( "#Audio# TriggerAnimator could not find an animator attached to object" );
	}

	public void TriggerEvent()
	{
		// With no subscribers the delegate is null and nothing happens.
		if (triggerDelegate != null)
		{
			triggerDelegate(gameObject);
		}
	}
}
