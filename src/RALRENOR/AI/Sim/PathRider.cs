/*
 * Walks a point along a polyline path, keeping the index of the current segment between calls;
 * Reset supplies the path and rewinds to the first segment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    public class PathRider : IPathRider
    {
        private int m_segment;
        private IList<Vector3> m_path;

        public void Reset(IList<Vector3> path)
        {
            m_path = path;
            m_segment = 0;
        }

        public Vector3 Move(Vector3 source, float dist)
        {
            // Consumes whole segments while the next waypoint is within the remaining distance,
            // stopping before the last segment. Example: on path (0,0,0),(3,0,0),(6,0,0), a step
            // of 4 from the start reaches the middle point with 1 left, then moves on to (4,0,0).
            while (m_segment < m_path.Count - 2 && MathUtil.WithinDistance(source, m_path[m_segment + 1], dist))
            {
                dist -= MathUtil.Distance(m_path[m_segment + 1], source);
                source = m_path[m_segment + 1];
                m_segment++;
            }

            // Paths of zero or one point land here and leave the source unchanged.
            if (m_segment >= m_path.Count - 1)
            {
                return source;
            }
            else
            {
                Vector3 target = m_path[m_segment + 1];
                if (MathUtil.WithinDistance(source, target, dist))
                {
                    return target;
                }
                else
                {
                    Vector3 move = (target - source).normalized;
                    source += move * dist;
                    return source;
                }
            }
        }

        #region unused methods
        public void Draw()
        {
        }
        #endregion
    }
}
