using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.Units
{
    /// <summary>
    /// Helper class to notify when a path/pathfinder is stuck and can't path and tries to start a new path.
    /// </summary>
    public class PathStuckFixer
    {
        private readonly Unit m_unit;
        
        public PathStuckFixer([NotNull] Unit unit)
        {
            if (unit == null)
            {
                throw new System.ArgumentNullException("unit");
            }
            
            m_unit = unit;
        }
        
        /// <summary>
        /// Call this in the Update loop of your Unit you're trying to fix. Or as long as you need fixing.
        /// </summary>
        /// <param name="target"></param>
        public void Update(Vector3 target)
        {
            // Requests a path only when pathing is enabled, none exists and none is pending, so no
            // new request is issued while one is in flight.
            if (m_unit.PathIsEnabled() && !m_unit.PathHasPath() && !m_unit.PathPending())
            {
                m_unit.PathMoveTo(target);
            }
        }
    }
}
