/*
 * A single animated spike that plays its unleash or retract animation after a per-spike delay, and
 * can test which entities lie within its damage radius and report them to its ScatterSpikeTrap.
 * ToggleVisuals restarts the countdown, and Update fires the matching Animator trigger once the
 * delay has passed.
 */
namespace RALRENOR
{
    using System.Collections.Generic;
    using RALRENOR.Entities;
    using RALRENOR.Units;
    using UnityEngine;

    public class Spike : MonoBehaviour
    {
        public float SpikeDamageRadius; 
        public float MaxDelay;

        private ScatterSpikeTrap m_parentTrap;
        private Animator m_animator;
        private bool m_needsAnim;
        private bool m_retracting;
        private float m_delay;
        private float m_currDelayTime;
        
        public void Awake()
        {
            m_animator = GetComponent< Animator >();
            // A random delay in 0..MaxDelay staggers the spikes; OverrideDelay can replace it.
            m_delay = Random.Range( 0f, MaxDelay );
        }

        public void Update()
        {
            if ( m_needsAnim )
            {
                m_currDelayTime += Time.deltaTime;
                // Each toggle fires exactly one Animator trigger; a new toggle before then
                // restarts the wait and replaces the direction.
                if( m_currDelayTime >= m_delay )
                {
                    m_needsAnim = false;
                    if( m_retracting )
                    {
                        m_animator.SetTrigger( "Reset" );
                    }
                    else
                    {
                        m_animator.SetTrigger( "Unleash" );
                    }
                }
            }
        }

        public void OverrideDelay( float overrideValue )
        {
            m_delay = overrideValue;
        }

        public void ToggleVisuals( bool retract )
        {
            m_currDelayTime = 0f;
            m_retracting = retract;
            m_needsAnim = true;
        }

        public void ProcessHits( List< Entity > m_possibleEntites )
        {
            // Compares squared distances. With a radius of 2 the limit is 4, so an entity 1.5 away
            // (2.25) counts; the parent trap drops duplicates.
            float squareDistance = SpikeDamageRadius * SpikeDamageRadius;
            Vector3 pos = transform.position;
            for ( int i = 0; i < m_possibleEntites.Count; ++i )
            {
                if( ( m_possibleEntites[ i ].GetPos() - pos ).sqrMagnitude <= squareDistance )
                {
                    m_parentTrap.AddHitTarget( m_possibleEntites[ i ] );
                }
            }
        }

        public void SetParentTrap( ScatterSpikeTrap trap )
        {
            // Must be set before ProcessHits runs.
            m_parentTrap = trap;
        }
        
        public void OnDrawGizmosSelected()
        {

        }
    }
}
