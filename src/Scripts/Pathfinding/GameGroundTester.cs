/*
 * Snaps positions onto the small-walkable navmesh and accepts a snapped point only if a complete
 * path joins it to the navmesh point nearest the world origin and it lies within 0.25 units of the
 * input on XZ.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
    public class GameGroundTester : IGroundTester
    {
        private Vector3 m_truth;

        public GameGroundTester() {
			// Sampled once; .Value throws if no navmesh lies within 3 units of the origin.
			m_truth = _navmeshSamplePos(Vector3.zero).Value;
		}

		public Vector3? ToGround(Vector3 pos)
		{
			var navmeshPos = _navmeshSamplePos(pos);
			if (navmeshPos != null && PathUtil.CalculatePath(navmeshPos.Value, m_truth).Length > 0) {
				var b = navmeshPos.Value;
				if (MathUtil.WithinDistanceXZ(pos, b, 0.25f)) {
					return b;
				}
			}
			return null;
		}

		public static Vector3? ToGroundPhysicsRaycast(Vector3 pos, int layerMask) {
			if (Physics.Raycast(new Ray(pos + Vector3.up * 100f, Vector3.down), out var hit, 1000f, layerMask)) {
				return hit.point;
			}
			return null;
        }

		private Vector3? _navmeshSamplePos(Vector3 pos) {
			if (NavMesh.SamplePosition(pos, out var navHit, 3f, PathUtil.FilterSmallWalkable)) {
				return navHit.position;
			}

			return null;
		}
	}
}
