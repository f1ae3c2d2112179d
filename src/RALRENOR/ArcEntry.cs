using RALRENOR.Entities;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// One channelled beam from a caster to one target (the Lich's and the Demon Mage's channels). Each frame the
    /// beam's end catches up with the target and its points are laid along the line from the caster's arc bone
    /// (or the source transform) to that end, lifted by the height curve.
    /// </summary>
    public class ArcEntry
    {
        private readonly ArcReactor_Arc m_arc;
        private readonly Entity m_target;
        private readonly Unit m_caster;
        private readonly AnimationCurve m_heightCurve;
        private readonly float m_maxHeight;
        private readonly float m_catchUpSpeed;
        private readonly Transform m_source;

        private Vector3 m_currentEnd;

        /// <param name="arc">The beam instance, with one shape point per key of the curve.</param>
        /// <param name="target">The entity the beam reaches for.</param>
        /// <param name="caster">The channelling unit the beam starts from, or null to start from <paramref name="source"/>.</param>
        /// <param name="heightCurve">The beam's height along its length (0 at the caster, 1 at the target).</param>
        /// <param name="maxHeight">The height the curve's value of 1 stands for.</param>
        /// <param name="catchUpSpeed">The share of the distance to the target the beam's end covers each 60th of a second.</param>
        /// <param name="source">Where the beam starts when there is no caster.</param>
        public ArcEntry(ArcReactor_Arc arc, Entity target, Unit caster, AnimationCurve heightCurve, float maxHeight,
            float catchUpSpeed, Transform source)
        {
            m_arc = arc;
            m_target = target;
            m_caster = caster;
            m_heightCurve = heightCurve;
            m_maxHeight = maxHeight;
            // Clamped so the catch-up share stays in 0..1. At 0 the end never moves from its
            // start; at 1 it snaps to the target every frame.
            m_catchUpSpeed = Mathf.Clamp01(catchUpSpeed);
            m_source = source;

            // The end starts at the beam's origin, so the beam grows out toward the target instead
            // of appearing at full length.
            m_currentEnd = _startPosition();
            _layPoints();
        }

        public ArcReactor_Arc GetArc()
        {
            return m_arc;
        }

        public void Update(float deltaTime)
        {
            // Once the target is gone the end stays where it was, while the start keeps following
            // the caster.
            if (m_target != null && !m_target.IsDestroyed())
            {
                Vector3 targetPos = m_target.GetPos() + Vector3.up * m_target.GetVerticalTargetOffset();
                // Frame-rate independent: the gap left shrinks by a factor of (1 - speed) per 1/60
                // s. E.g. speed 0.1 at 30 fps closes 1 - 0.9^2 = 0.19 of the gap per frame, the
                // same as two frames at 60 fps.
                float share = 1.0f - Mathf.Pow(1.0f - m_catchUpSpeed, deltaTime * 60.0f);
                m_currentEnd = Vector3.Lerp(m_currentEnd, targetPos, share);
            }
            _layPoints();
        }

        private Vector3 _startPosition()
        {
            if (m_caster != null)
            {
                return m_caster.GetBonePositionForArc();
            }
            if (m_source != null)
            {
                return m_source.position;
            }
            return m_arc != null ? m_arc.transform.position : Vector3.zero;
        }

        private void _layPoints()
        {
            if (m_arc == null)
            {
                return;
            }

            Vector3[] points = m_arc.shapePoints;
            if (points == null || points.Length == 0)
            {
                return;
            }

            Vector3 start = _startPosition();
            int last = points.Length - 1;
            for (int i = 0; i < points.Length; i++)
            {
                // Points are spread evenly from start to end. E.g. 5 points give t = 0, 0.25, 0.5,
                // 0.75, 1. A single point gets t = 0, which avoids dividing by zero, and sits at
                // the start.
                float t = last > 0 ? (float)i / last : 0.0f;
                float height = m_heightCurve != null ? m_heightCurve.Evaluate(t) * m_maxHeight : 0.0f;
                points[i] = Vector3.Lerp(start, m_currentEnd, t) + Vector3.up * height;
            }
        }
    }
}
