/*
 * Eases a transform from a start pose to an end pose over a fixed duration. Both poses are taken
 * once in the constructor. Each Update advances progress by the frame's share of the duration and
 * hands both poses to MathUtil.SmoothLerp, limited to the chosen operations, until IsDone reports
 * completion.
 */
using RALRENOR;
using UnityEngine;

namespace RALRENOR
{
    public class CameraTranslation
    {
        readonly MathUtil.RALRENORTransform       m_from;
        readonly MathUtil.RALRENORTransform       m_to;
        readonly float                       m_duration;
        readonly bool                        m_allowMovement;
        readonly MathUtil.Operation          m_operations;
        float                                m_progress;

        public CameraTranslation(Transform from, Transform to, float duration, bool allowMovement = false, MathUtil.Operation operations = MathUtil.Operation.All)
        {
            m_from          = MathUtil.RALRENORTransform.FromTransform(from);
            m_to            = MathUtil.RALRENORTransform.FromTransform(to);
            m_duration      = duration;
            m_allowMovement = allowMovement;
            m_operations    = operations;
        }

        public CameraTranslation(Transform from, MathUtil.RALRENORTransform to, float duration, bool allowMovement = false, MathUtil.Operation operations = MathUtil.Operation.All)
        {
            m_from          = MathUtil.RALRENORTransform.FromTransform(from);
            m_to            = to;
            m_duration      = duration;
            m_allowMovement = allowMovement;
            m_operations = operations;
        }

        public void Update(Transform outTransform, float dt)
        {
            // Progress is not clamped here. With a 2-second duration and a dt of 0.5, it reaches 1
            // after four calls. A zero duration with a positive dt makes it infinite at once.
            m_progress += dt / m_duration;
            MathUtil.SmoothLerp(outTransform, m_from.position, m_to.position, m_from.rotation, m_to.rotation, m_progress, m_operations);
        }

        public bool IsDone()
        {
            return m_progress >= 1f;
        }

        /// <summary>
        /// Only reports the flag; the caller decides what movement to permit during the move.
        /// </summary>
        public bool AllowMovement()
        {
            return m_allowMovement;
        }
    }
}
