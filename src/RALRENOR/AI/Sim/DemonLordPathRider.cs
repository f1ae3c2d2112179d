using System;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    /// <summary>
    /// Represents a path rider that flies towards the target while it is far from it
    /// and moves along the ground once it is close enough to the target.
    /// </summary>
    internal class DemonLordPathRider : IPathRider
    {
        private enum State
        {
            Ground,
            Flying
        }
        /// <summary>
        /// Starts in Ground, the enum's default value, so the first Move call only checks distance.
        /// </summary>
        private State m_state;

        private readonly TestEntity m_biTarget;
        private IPathRider m_flyingPathRider;

        public DemonLordPathRider(TestEntity biTarget, float flyHeight)
        {
            m_biTarget = biTarget;

            var flyingPathRider = new FlyingPathRider();
            flyingPathRider.Reset(biTarget, flyHeight);
            m_flyingPathRider = flyingPathRider;
        }

        public Vector3 Move(Vector3 v1, float dist)
        {
            // The state only changes between calls. A switch to Flying returns v1 unmoved, and
            // flying movement begins on the next call.
            switch (m_state)
            {
                case State.Ground:
                    if (_shouldGoToGround(v1))
                    {
                        // apply ground path rider behaviour. go straight to the target
                        v1 = Vector3.Lerp(v1, m_biTarget.Position, 0.5f);
                    }
                    else
                    {
                        m_state = State.Flying;
                    }

                    break;
                case State.Flying:
                    v1 = m_flyingPathRider.Move(v1, dist);
                    // Checked after the flying step, so landing takes effect on the next call.
                    if (_shouldGoToGround(v1))
                    {
                        m_state = State.Ground;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return v1;
        }

        private bool _shouldGoToGround(Vector3 v1)
        {
            // Compares XZ only, so a rider hovering at fly height straight above the target counts
            // as within range.
            return MathUtil.WithinDistanceXZ(v1, m_biTarget.Position, 1.0f);
        }

        #region unused methods
        public void Draw()
        {
            
        }
        #endregion
    }
}
