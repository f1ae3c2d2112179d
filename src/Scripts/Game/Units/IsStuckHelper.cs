/*
 * Reports when a position has stayed within m_stuckDistance of an anchor point for longer than
 * m_stuckTime.
 */
using UnityEngine;

namespace RALRENOR.Units
{
	public class IsStuckHelper
    {
        private readonly float m_stuckDistance;
		private readonly float m_stuckTime;
        private float m_stuckTimer;
		private Vector3 m_stuckPos;
	    
	    public IsStuckHelper(float stuckDistance, float stuckTime)
	    {
	        m_stuckDistance = stuckDistance;
			m_stuckTime = stuckTime;
	    }
	    
	    public void Update(Vector3 pos, float dt)
	    {
	        // Leaving the radius moves the anchor to pos and restarts the timer. The anchor starts
	        // at the origin, and Reset keeps the anchor.
	        if (MathUtil.WithinDistance(pos, m_stuckPos, m_stuckDistance))
	        {
	            m_stuckTimer += dt;
	        }
	        else
	        {
	            m_stuckTimer = 0;
				m_stuckPos = pos;
	        }
	    }

	    public bool IsStuck()
	    {
	        return m_stuckTimer > m_stuckTime;
	    }
	    
	    public void Reset()
	    {
	        m_stuckTimer = 0;
	    }
	}
}
