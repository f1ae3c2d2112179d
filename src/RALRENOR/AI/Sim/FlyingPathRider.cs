/*
 * Moves a point each step toward a spot flyHeight above a target, re-reading the target's position
 * on every call so it follows a moving target. Reset must run before Move.
 */
using UnityEngine;

namespace RALRENOR.AI.Sim
{

    /// <summary>
    /// Represents a path rider which flies towards a point at a given height above its target.
    /// </summary>
    public class FlyingPathRider : IPathRider
    {
        private IPositionable m_target;
        private float m_flyHeight;

        public void Reset(TestEntity target, float flyHeight)
        {
            m_target = target;
            m_flyHeight = flyHeight;
        }

        public Vector3 Move(Vector3 source, float dist)
        {
            Vector3 desiredPos = m_target.Position + Vector3.up * m_flyHeight;
            Vector3 toDesired = desiredPos - source;
            // Within 0.1 units (0.01 squared) of the goal, the source is returned unchanged.
            if (toDesired.sqrMagnitude > 0.01f)
            {
                // Snaps to the goal when it is closer than one step; for example, with a step of 2
                // and the goal 1.5 away, the goal itself is returned.
                if (toDesired.sqrMagnitude < dist * dist)
                {
                    return desiredPos;
                }
                else
                {
                    Vector3 direction = toDesired.normalized;
                    return source + direction * dist;
                }
            }

            return source;
        }

        #region unused methods
        public void Draw()
        {
            
        }
        #endregion
    }
}
